using System;

namespace Selrefen.Common
{
	/// <summary>
	/// Records the date a class was first written.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public class CreationDateAttribute : Attribute
	{
		public CreationDateAttribute(string date) {
			Date = date;
		}

		public readonly string Date;
	}

	/// <summary>
	/// Records who wrote a class.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public class AuthorAttribute : Attribute
	{
		public AuthorAttribute(Authors author) {
			Author = author;
		}

		public readonly Authors Author;
	}
}
