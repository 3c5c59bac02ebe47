/*
 * Immutable event data holding the endpoint, the reason text and the source flag for a failed
 * connection or a rejected logon.
 */
using System.Net;

namespace Selrefen.Sockets
{
	/// <summary>
	/// Describes why a connection attempt failed.
	/// </summary>
	public class ConnectionFailedEventArgs : ConnectionEventArgs
	{
		private string _Reason;
		private bool _GarrilinError;

		public ConnectionFailedEventArgs(EndPoint endPoint, bool garrilinError, string reason) : base(endPoint)
		{
			// True when the server sent the failure text, and false for socket errors or an
			// unreachable server.
			_GarrilinError = garrilinError;
			_Reason = reason;
		}

		public string Reason
		{
			get
			{
				return(_Reason);
			}
		}

		public bool GarrilinError
		{
			get
			{
				return(_GarrilinError);
			}
		}
	}
}
