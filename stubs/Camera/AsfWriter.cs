/*
 * Stand-in for the Windows Media ASF writer that records an event's video: these machines have no
 * Windows Media codecs. It writes a minimal ASF header (a header object holding a file properties
 * object, with the play duration and a preroll of 0, and one video stream properties object with
 * the width and height, as the project's own AsfFileInfo reads them), then a data object whose
 * body is the event's frames, each as its time from the first frame (Int64, 100 ns units), its
 * length (Int32) and its JPEG bytes. Close writes the duration and the frame count back into the
 * header. AsfReader reads such a file back frame by frame.
 */
using System;
using System.IO;

namespace Selrefen.DirectShow.WindowsMedia
{
	public class AsfWriter : IDisposable
	{
		internal static readonly Guid HeaderObject = new Guid("75B22630-668E-11CF-A6D9-00AA0062CE6C");
		internal static readonly Guid DataObject = new Guid("75B22636-668E-11CF-A6D9-00AA0062CE6C");
		internal static readonly Guid FilePropertiesObject = new Guid("8CABDCA1-A947-11CF-8EE4-00C00C205365");
		internal static readonly Guid StreamPropertiesObject = new Guid("B7DC0791-A9B7-11CF-8EE6-00C00C205365");
		internal static readonly Guid VideoMedia = new Guid("BC19EFC0-5B4D-11CF-A8FD-00805F5C442B");
		internal static readonly Guid NoErrorCorrection = new Guid("20FB5700-5B55-11CF-A8FD-00805F5C442B");

		internal const int FileObjectSize = 104;
		internal const int StreamObjectSize = 24 + 16 + 38 + 11 + 40;
		internal const int HeaderSize = 30 + FileObjectSize + StreamObjectSize;
		internal const int DataHeaderSize = 50;

		private const int PlayDurationOffset = 30 + 24 + 16 + 8 + 8 + 8;

		private FileStream _Stream;
		private BinaryWriter _Writer;
		private Guid _FileId = Guid.NewGuid();
		private DateTime _First = DateTime.MinValue;
		private long _Duration;
		private long _Frames;

		public AsfWriter(string fileName, int width, int height)
		{
			_Stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read);
			_Writer = new BinaryWriter(_Stream);
			WriteHeader(width, height);
		}

		public void WriteFrame(byte[] jpeg, DateTime frameTime)
		{
			if(_First == DateTime.MinValue)
				_First = frameTime;
			long time = Math.Max(_Duration, (frameTime - _First).Ticks);
			_Writer.Write(time);
			_Writer.Write(jpeg.Length);
			_Writer.Write(jpeg);
			_Duration = time;
			_Frames++;
		}

		public void Close()
		{
			if(_Writer == null)
				return;
			long length = _Stream.Length;
			_Stream.Seek(30 + 24 + 16, SeekOrigin.Begin);
			_Writer.Write(length);
			_Stream.Seek(30 + 24 + 16 + 8 + 8, SeekOrigin.Begin);
			_Writer.Write(_Frames);
			_Stream.Seek(PlayDurationOffset, SeekOrigin.Begin);
			_Writer.Write(_Duration);
			_Writer.Write(_Duration);
			_Stream.Seek(HeaderSize + 16, SeekOrigin.Begin);
			_Writer.Write(length - HeaderSize);
			_Stream.Seek(HeaderSize + 16 + 8 + 16, SeekOrigin.Begin);
			_Writer.Write(_Frames);
			_Writer.Close();
			_Writer = null;
		}

		public void Dispose()
		{
			Close();
		}

		private void WriteHeader(int width, int height)
		{
			BinaryWriter w = _Writer;

			w.Write(HeaderObject.ToByteArray());
			w.Write((long)HeaderSize);
			w.Write(2);
			w.Write((byte)1);
			w.Write((byte)2);

			w.Write(FilePropertiesObject.ToByteArray());
			w.Write((long)FileObjectSize);
			w.Write(_FileId.ToByteArray());
			w.Write(0L);						// file size
			w.Write(DateTime.Now.ToFileTimeUtc());
			w.Write(0L);						// data packets
			w.Write(0L);						// play duration
			w.Write(0L);						// send duration
			w.Write(0L);						// preroll (ms)
			w.Write(2);							// flags: seekable
			w.Write(0);
			w.Write(0);
			w.Write(0);

			w.Write(StreamPropertiesObject.ToByteArray());
			w.Write((long)StreamObjectSize);
			w.Write(VideoMedia.ToByteArray());
			w.Write(NoErrorCorrection.ToByteArray());
			w.Write(0L);						// time offset
			w.Write(11 + 40);					// type-specific data length
			w.Write(0);							// error correction data length
			w.Write((short)1);					// stream number
			w.Write(0);
			w.Write(width);
			w.Write(height);
			w.Write((byte)2);
			w.Write((short)40);
			w.Write(40);						// BITMAPINFOHEADER
			w.Write(width);
			w.Write(height);
			w.Write((short)1);
			w.Write((short)24);
			w.Write(0x47504A4D);				// 'MJPG'
			w.Write(width * height * 3);
			w.Write(0);
			w.Write(0);
			w.Write(0);
			w.Write(0);

			w.Write(DataObject.ToByteArray());
			w.Write((long)DataHeaderSize);
			w.Write(_FileId.ToByteArray());
			w.Write(0L);						// total data packets
			w.Write((short)0x0101);
		}
	}
}
