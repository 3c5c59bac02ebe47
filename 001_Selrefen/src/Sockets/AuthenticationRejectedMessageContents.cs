/*
 * The server's refusal of a log-on, with its reason. It travels as a text message, so the client
 * reads the reason as the Message of a SecureDataMessageContents.
 */
namespace Selrefen.Sockets
{
	public class AuthenticationRejectedMessageContents : SecureDataMessageContents
	{
		public AuthenticationRejectedMessageContents(string reason) : base(reason)
		{
		}
	}
}
