/*
 * A text message: the session keys of the key exchange, and plain strings sent with BeginSend.
 */
using System.IO;

namespace Selrefen.Sockets
{
	public class SecureDataMessageContents : MessageContents
	{
		private string _Message;

		public SecureDataMessageContents(string message) : base(MessageType.Message)
		{
			_Message = message;
		}

		public string Message
		{
			get
			{
				return _Message;
			}
		}

		protected override void WriteBody(BinaryWriter writer)
		{
			WriteString(writer, _Message);
		}

		protected override void ReadBody(BinaryReader reader)
		{
			_Message = reader.ReadString();
		}
	}
}
