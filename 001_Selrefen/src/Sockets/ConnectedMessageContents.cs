/*
 * The server's acceptance of a log-on. It carries the one number it is built with.
 */
using System.IO;

namespace Selrefen.Sockets
{
	public class ConnectedMessageContents : MessageContents
	{
		private int _Value;

		public ConnectedMessageContents(int value) : base(MessageType.Connected)
		{
			_Value = value;
		}

		protected override void WriteBody(BinaryWriter writer)
		{
			writer.Write(_Value);
		}

		protected override void ReadBody(BinaryReader reader)
		{
			_Value = reader.ReadInt32();
		}
	}
}
