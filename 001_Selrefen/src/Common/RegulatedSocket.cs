/*
 * Wraps a socket and a stream so that each Read and Write on the stream is bracketed by calls into
 * BandwidthRegulator, which is given the byte count after each transfer. All other stream members
 * pass straight through to the wrapped stream.
 */
using System.Net.Sockets;
using System.IO;
namespace Selrefen.Common
{
	public class RegulatedSocket
	{
		private Socket _Socket;

		public RegulatedSocket(Socket socket)
		{
			_Socket = socket;
		}

		public Socket Socket { get { return _Socket; } }
	}

	public class RegulatedNetworkStream : Stream
	{
		private Stream _Stream;
		
		public RegulatedNetworkStream(Stream stream)
		{
			_Stream = stream;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// The count reported to the regulator is the number actually read, which can be less
			// than count, or 0 at end of stream. Write reports the requested count instead,
			// because Stream.Write returns no total.
			BandwidthRegulator.BeginReceive();

			int result = _Stream.Read(buffer, offset, count);

			BandwidthRegulator.EndReceive(result);

			return result;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			BandwidthRegulator.BeginSend();

			_Stream.Write(buffer, offset, count);

			BandwidthRegulator.EndSend(_Stream, count);
		}

		public bool DataAvailable
		{
			get
			{
				// Needs the wrapped stream to be a NetworkStream; for any other stream the `as`
				// cast yields null before DataAvailable is read.
				return (_Stream as NetworkStream).DataAvailable;
			}
		}

		public override bool CanRead { get { return _Stream.CanRead; } }
		public override bool CanSeek { get { return _Stream.CanSeek; } }
		public override bool CanWrite { get { return _Stream.CanWrite; } }

		public override long Length { get { return _Stream.Length; } }

		public override long Position
		{
			get
			{
				return _Stream.Position;
			}
			set
			{
				_Stream.Position = value;
			}
		}

		public override long Seek(long offset, SeekOrigin origin) { return _Stream.Seek(offset, origin); }
		public override void SetLength(long value) { _Stream.SetLength(value); }
		public override void Flush() { _Stream.Flush(); }
	}
}
