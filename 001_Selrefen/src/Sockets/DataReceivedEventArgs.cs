using System.Net;

namespace Selrefen.Sockets
{
	/// <summary>
	/// Carries an object received over the connection.
	/// </summary>
	public class DataReceivedEventArgs : ConnectionEventArgs
	{
		private object _Data;

		public DataReceivedEventArgs(EndPoint endPoint, object data) : base(endPoint)
		{
			_Data = data;
		}

		public object Data
		{
			get
			{
				return(_Data);
			}
		}
	}
}
