/*
 * Stand-in for the parts of the LZMA SDK that FileArchive and the SDK files in 001_Selrefen/src/SevenZip
 * call: CoderPropID, the LZMA Encoder and Decoder, and the LZ IInWindowStream interface. The coding itself
 * is handed on to SharpCompress (NuGet). The encoder passes on the dictionary size, the number of fast
 * bytes and the end marker; the literal and position bits stay at SharpCompress's own (lc 3, lp 0, pb 2),
 * which are what FileArchive asks for, and SharpCompress picks the match finder. The properties written
 * are the ones the stream was really coded with, so the Decoder reads every such stream back.
 */
using System;
using System.IO;
using Lzma = SharpCompress.Compressors.LZMA;

namespace SevenZip
{
	public enum CoderPropID
	{
		DictionarySize,
		PosStateBits,
		LitContextBits,
		LitPosBits,
		Algorithm,
		NumFastBytes,
		MatchFinder,
		EndMarker
	}
}

namespace SevenZip.Compression.LZ
{
	interface IInWindowStream
	{
	}
}

namespace SevenZip.Compression.LZMA
{
	public class Encoder : ISetCoderProperties, IWriteCoderProperties
	{
		int _DictionarySize = 1 << 20;
		int _NumFastBytes = 32;
		bool _EndMarker = false;

		public void SetCoderProperties(CoderPropID[] propIDs, object[] properties)
		{
			for (int i = 0; i < propIDs.Length; i++)
			{
				switch (propIDs[i])
				{
					case CoderPropID.DictionarySize:
						_DictionarySize = (int)properties[i];
						break;
					case CoderPropID.NumFastBytes:
						_NumFastBytes = (int)properties[i];
						break;
					case CoderPropID.EndMarker:
						_EndMarker = (bool)properties[i];
						break;
				}
			}
		}

		Lzma.LzmaEncoderProperties Properties
		{
			get { return new Lzma.LzmaEncoderProperties(_EndMarker, _DictionarySize, _NumFastBytes); }
		}

		public void WriteCoderProperties(Stream outStream)
		{
			using (Lzma.LzmaStream lzma = new Lzma.LzmaStream(Properties, false, Stream.Null))
			{
				byte[] properties = lzma.Properties;
				outStream.Write(properties, 0, properties.Length);
			}
		}

		/// <summary>
		/// Compresses inSize bytes of inStream (all of it when inSize is -1) into outStream.
		/// </summary>
		public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
		{
			byte[] buffer = new byte[65536];
			long total = 0;
			using (Lzma.LzmaStream lzma = new Lzma.LzmaStream(Properties, false, outStream))
			{
				while (inSize < 0 || total < inSize)
				{
					int read = inStream.Read(buffer, 0, inSize < 0 ? buffer.Length : (int)Math.Min(buffer.Length, inSize - total));
					if (read <= 0)
						break;
					lzma.Write(buffer, 0, read);
					total += read;
				}
			}
		}
	}

	public class Decoder : ISetDecoderProperties
	{
		Lzma.Decoder _Decoder = new Lzma.Decoder();

		public void SetDecoderProperties(byte[] properties)
		{
			_Decoder.SetDecoderProperties(properties);
		}

		/// <summary>
		/// Decompresses inSize bytes of inStream into outStream, stopping after outSize bytes.
		/// </summary>
		public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
		{
			_Decoder.Code(inStream, outStream, inSize, outSize, null);
		}
	}
}
