using System;

namespace Selrefen.Sockets
{
	/// <summary>
	/// Thrown when the server cannot be reached.
	/// </summary>
	public class ServerUnreachableException : Exception
	{
		public ServerUnreachableException(string message) : base(message)
		{
		}
	}
}
