using System;
using System.Net;

namespace Selrefen.Sockets
{
	/// <summary>
	/// Base class for connection events; carries the remote endpoint.
	/// </summary>
	public class ConnectionEventArgs : EventArgs
	{
		private EndPoint _EndPoint;

		public ConnectionEventArgs(EndPoint endPoint)
		{
			_EndPoint=endPoint;
		}

		public EndPoint EndPoint
		{
			get
			{
				return(_EndPoint);
			}
		}
	}
}
