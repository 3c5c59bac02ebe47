/*
 * Immutable event data holding a remote endpoint plus the connection and authentication flags as
 * they stood when the event was raised.
 */
using System.Net;

namespace Selrefen.Sockets
{
	/// <summary>
	/// Describes the new connection and authentication state.
	/// </summary>
	public class ConnectionChangedEventArgs : ConnectionEventArgs
	{
		private bool _Connected;
		private bool _Authenticated;

		public ConnectionChangedEventArgs(EndPoint endPoint, bool connected, bool authenticated) : base(endPoint)
		{
			_Connected = connected;
			// Authenticated is true only after the server's Connected reply; connected alone may
			// mean keys are still being exchanged.
			_Authenticated = authenticated;
		}

		public bool Connected
		{
			get
			{
				return(_Connected);
			}
		}

		public bool Authenticated
		{
			get
			{
				return(_Authenticated);
			}
		}
	}
}
