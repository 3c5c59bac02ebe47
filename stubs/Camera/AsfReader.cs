/*
 * Stand-in for the Windows Media ASF reader that plays an event's video back: reads the files that
 * AsfWriter writes. It indexes the frames of the data object when opened (a last frame cut short,
 * as in a file still being written, is left out) and decodes one frame at a time on request.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;

namespace Selrefen.DirectShow.WindowsMedia
{
	public class AsfReader : IDisposable
	{
		private FileStream _Stream;
		private ArrayList _Times = new ArrayList();
		private ArrayList _Offsets = new ArrayList();

		public AsfReader(string fileName)
		{
			_Stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
			BinaryReader reader = new BinaryReader(_Stream);
			if(_Stream.Length < AsfWriter.HeaderSize + AsfWriter.DataHeaderSize)
				return;
			_Stream.Seek(16, SeekOrigin.Begin);
			long position = reader.ReadInt64() + AsfWriter.DataHeaderSize;
			while(position + 12 <= _Stream.Length)
			{
				_Stream.Seek(position, SeekOrigin.Begin);
				long time = reader.ReadInt64();
				int length = reader.ReadInt32();
				if(length < 0 || position + 12 + length > _Stream.Length)
					break;
				_Times.Add(time);
				_Offsets.Add(position);
				position += 12 + length;
			}
		}

		/// <summary>The time of the last frame, in 100 ns units.</summary>
		public long Duration
		{
			get { return _Times.Count == 0 ? 0 : (long)_Times[_Times.Count - 1]; }
		}

		/// <summary>The index of the frame showing at the given time (100 ns units), or -1.</summary>
		public int FrameAt(long position)
		{
			int index = -1;
			while(index + 1 < _Times.Count && (long)_Times[index + 1] <= position)
				index++;
			return index;
		}

		public Bitmap ReadFrame(int index)
		{
			BinaryReader reader = new BinaryReader(_Stream);
			_Stream.Seek((long)_Offsets[index] + 8, SeekOrigin.Begin);
			byte[] data = reader.ReadBytes(reader.ReadInt32());
			using(MemoryStream ms = new MemoryStream(data))
			using(Image image = Image.FromStream(ms))
				return new Bitmap(image);
		}

		public void Dispose()
		{
			if(_Stream != null)
				_Stream.Close();
			_Stream = null;
		}
	}
}
