using System.Net;

namespace Selrefen.Sockets
{
	/// <summary>
	/// Carries a message received over the connection.
	/// </summary>
	public class MessageReceivedEventArgs : ConnectionEventArgs
	{
		private MessageContents _Message;

		public MessageReceivedEventArgs(EndPoint endPoint, MessageContents message) : base(endPoint)
		{
			_Message = message;
		}

		public MessageContents Message
		{
			get
			{
				return(_Message);
			}
		}
	}
}
