/*
 * Passes a client's user name and password to ConnectionRequest handlers and collects their
 * answer. A handler sets Accept to let the client in, or leaves it false and may set Reason, which
 * is sent back with the refusal.
 */
using System;
using System.Net.Sockets;

namespace Selrefen.Sockets
{
	public class ConnectionRequestEventArgs : EventArgs
	{
		private Socket _Socket;
		/// <summary>
		/// Defaults to false, so a request that no handler answers is refused.
		/// </summary>
		private bool _Accept;
		private string _Username;
		private string _Password;
		/// <summary>
		/// Starts empty, so a refusal without a reason sends an empty text.
		/// </summary>
		private string _Reason = "";

		public ConnectionRequestEventArgs(Socket socket, string username, string password)
		{
			_Socket = socket;
			_Username = username;
			_Password = password;
		}

		public Socket Socket
		{
			get
			{
				return _Socket;
			}
		}

		public bool Accept
		{
			get
			{
				return _Accept;
			}
			set
			{
				_Accept = value;
			}
		}

		public string Reason
		{
			get
			{
				return _Reason;
			}
			set
			{
				_Reason = value;
			}
		}

		public string Username
		{
			get
			{
				return _Username;
			}
		}

		public string Password
		{
			get
			{
				return _Password;
			}
		}
	}
}
