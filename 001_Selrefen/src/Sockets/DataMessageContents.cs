/*
 * One chunk of a serialized object (see DataMessageEnumerator): its index, the number of chunks
 * and the bytes. The object itself stays on the sending side, for the DataSent event.
 */
using System.IO;
using System.Net.Sockets;

using Selrefen.Objects;

namespace Selrefen.Sockets
{
	public class DataMessageContents : MessageContents
	{
		private SerializableObject _OriginalData;
		private int _Index;
		private int _Total;
		private byte[] _Chunk;

		public DataMessageContents(SerializableObject originalData, int index, int total, byte[] chunk, Socket destination)
			: base(MessageType.Data, destination)
		{
			_OriginalData = originalData;
			_Index = index;
			_Total = total;
			_Chunk = chunk;
		}

		public SerializableObject OriginalData
		{
			get
			{
				return _OriginalData;
			}
		}

		internal int Index
		{
			get
			{
				return _Index;
			}
		}

		internal byte[] Chunk
		{
			get
			{
				return _Chunk;
			}
		}

		public bool IsLast
		{
			get
			{
				return _Index == _Total - 1;
			}
		}

		protected override void WriteBody(BinaryWriter writer)
		{
			writer.Write(_Index);
			writer.Write(_Total);
			writer.Write(_Chunk.Length);
			writer.Write(_Chunk);
		}

		protected override void ReadBody(BinaryReader reader)
		{
			_Index = reader.ReadInt32();
			_Total = reader.ReadInt32();
			_Chunk = reader.ReadBytes(reader.ReadInt32());
		}
	}
}
