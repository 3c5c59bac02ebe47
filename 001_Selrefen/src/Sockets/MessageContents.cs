/*
 * One message of the client/server protocol. On the wire it is the message type (one byte), the
 * message ID (Int32), the length of the body (Int32) and the body. The body holds what the kind of
 * message carries, encrypted with the key string of the sending side (Common.Encryption); a
 * message that carries nothing has an empty body. ReadMessage gives null for a body that does not
 * decrypt or read with the given key.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

using Selrefen.Common;

namespace Selrefen.Sockets
{
	public class MessageContents
	{
		/// <summary>
		/// Bytes before the body: type, ID and body length.
		/// </summary>
		public const int HeaderLength = 9;

		private static int _LastID;

		private MessageType _MessageType;
		private int _ID;
		private Socket _Destination;

		public MessageContents(MessageType messageType) : this(messageType, null)
		{
		}

		public MessageContents(MessageType messageType, Socket destination)
		{
			_MessageType = messageType;
			_Destination = destination;
			_ID = Interlocked.Increment(ref _LastID);
		}

		public int ID
		{
			get
			{
				return _ID;
			}
		}

		/// <summary>
		/// The socket the message goes to, or null for every connection.
		/// </summary>
		public Socket Destination
		{
			get
			{
				return _Destination;
			}
			set
			{
				_Destination = value;
			}
		}

		public MessageType MessageType
		{
			get
			{
				return _MessageType;
			}
		}

		public static MessageContents ShutdownMessage()
		{
			return new MessageContents(MessageType.Shutdown);
		}

		public static MessageContents DisconnectMessage()
		{
			return new MessageContents(MessageType.Disconnect);
		}

		protected virtual void WriteBody(BinaryWriter writer)
		{
		}

		protected virtual void ReadBody(BinaryReader reader)
		{
		}

		public byte[] GetBytes(string key)
		{
			MemoryStream body = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(body);
			WriteBody(writer);
			writer.Flush();
			byte[] data = body.Length == 0 ? new byte[0] : Encryption.Encrypt(body.ToArray(), key);

			MemoryStream stream = new MemoryStream(HeaderLength + data.Length);
			writer = new BinaryWriter(stream);
			writer.Write((byte)_MessageType);
			writer.Write(_ID);
			writer.Write(data.Length);
			writer.Write(data);
			writer.Flush();
			return stream.ToArray();
		}

		/// <summary>
		/// The length of the first message in the buffer, or -1 while it is not all there.
		/// </summary>
		public static int MessageLength(byte[] buffer, int count)
		{
			if (count < HeaderLength)
				return -1;
			int length = HeaderLength + BitConverter.ToInt32(buffer, HeaderLength - 4);
			return count < length ? -1 : length;
		}

		public static MessageContents ReadMessage(byte[] data, string key)
		{
			return ReadMessage(new BinaryReader(new MemoryStream(data)), key);
		}

		/// <summary>
		/// Reads one whole message from the reader, waiting for all of it.
		/// </summary>
		public static MessageContents ReadMessage(BinaryReader reader, string key)
		{
			MessageType type = (MessageType)reader.ReadByte();
			int id = reader.ReadInt32();
			int length = reader.ReadInt32();
			byte[] data = reader.ReadBytes(length);
			if (data.Length != length)
				throw new EndOfStreamException();

			MessageContents message;
			switch (type)
			{
				case MessageType.Message:
					message = new SecureDataMessageContents(null);
					break;
				case MessageType.Authenticate:
					message = new AuthenticationMessageContents(null, null);
					break;
				case MessageType.Connected:
					message = new ConnectedMessageContents(0);
					break;
				case MessageType.Data:
					message = new DataMessageContents(null, 0, 0, null, null);
					break;
				default:
					message = new MessageContents(type);
					break;
			}
			message._ID = id;
			if (length == 0)
				return message;
			try
			{
				message.ReadBody(new BinaryReader(new MemoryStream(Encryption.Decrypt(data, key))));
				return message;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Writes a string that may be null; it reads back as an empty string.
		/// </summary>
		protected static void WriteString(BinaryWriter writer, string text)
		{
			writer.Write(text == null ? "" : text);
		}
	}
}
