/*
 * Carries the remote end point and user name of a closed connection to ConnectionClosed handlers.
 * Both values are set at construction and are read-only.
 */
using System;
using System.Net;

namespace Selrefen.Sockets
{
	public class ConnectionClosedEventArgs : EventArgs
	{
		private IPEndPoint _EndPoint;
		private string _Username;

		public ConnectionClosedEventArgs(IPEndPoint endPoint, string username)
		{
			_EndPoint = endPoint;
			_Username = username;
		}

		public IPEndPoint EndPoint
		{
			get
			{
				return _EndPoint;
			}
		}

		public string Username
		{
			get
			{
				return _Username;
			}
		}
	}
}
