using System;

namespace SevenZip
{
	/// <summary>
	/// Data error exception.
	/// </summary>
	class DataErrorException: System.ApplicationException 
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public DataErrorException()
			:base("Data Error")
		{
		}
	};

	/// <summary>
	/// Invalid parameter exception.
	/// </summary>
	class InvalidParamException: System.ApplicationException 
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public InvalidParamException()
			:base("Invalid Parameter")
		{
		}
	};
}
