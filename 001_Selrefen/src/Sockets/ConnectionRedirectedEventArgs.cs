/*
 * Describes a connection that moved from one socket to another. The constructor reads the previous
 * socket's remote end point at once, so PreviousEndPoint stays available after that socket closes.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Selrefen.Sockets
{
	public class ConnectionRedirectedEventArgs : EventArgs
	{
		private Socket _Previous;
		private IPEndPoint _PreviousEndPoint;
		private Socket _Current;

		public ConnectionRedirectedEventArgs(Socket previous, Socket current)
		{
			_Previous = previous;
			_Current = current;
			// Throws if the previous socket no longer reports an end point, so this must run
			// before that socket is closed.
			_PreviousEndPoint = (IPEndPoint)previous.RemoteEndPoint;
		}

		public Socket Previous
		{
			get
			{
				return _Previous;
			}
		}

		public IPEndPoint PreviousEndPoint
		{
			get
			{
				return _PreviousEndPoint;
			}
		}

		public Socket Current
		{
			get
			{
				return _Current;
			}
		}
	}
}
