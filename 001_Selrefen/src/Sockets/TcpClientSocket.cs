/*
 * A TcpClient that hands out its socket; the client connection and the mail sender use it.
 */
using System.Net.Sockets;

namespace Selrefen.Sockets
{
	public class TcpClientSocket : TcpClient
	{
		public TcpClientSocket()
		{
		}

		public Socket Socket
		{
			get
			{
				return this.Client;
			}
		}
	}
}
