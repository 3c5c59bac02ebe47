/*
 * Stand-in for the LZMA SDK's range decoder, which BitTreeDecoder in 001_Selrefen/src/SevenZip reads its
 * bits through: Decoder holds the range and code read from a stream, BitDecoder is one adaptive
 * probability (11-bit, shifted by 5 on each update) deciding a single bit.
 */
using System.IO;

namespace SevenZip.Compression.RangeCoder
{
	class Decoder
	{
		internal uint Range;
		internal uint Code;
		internal Stream Stream;

		internal void Shift()
		{
			Code = (Code << 8) | (byte)Stream.ReadByte();
		}
	}

	struct BitDecoder
	{
		const int ProbBits = 11;
		const int MoveBits = 5;
		uint Prob;

		public void Init()
		{
			Prob = (1 << ProbBits) / 2;
		}

		public uint Decode(Decoder decoder)
		{
			uint bound = (decoder.Range >> ProbBits) * Prob;
			uint bit;
			if (decoder.Code < bound)
			{
				decoder.Range = bound;
				Prob += ((1 << ProbBits) - Prob) >> MoveBits;
				bit = 0;
			}
			else
			{
				decoder.Range -= bound;
				decoder.Code -= bound;
				Prob -= Prob >> MoveBits;
				bit = 1;
			}
			while (decoder.Range < (1 << 24))
			{
				decoder.Range <<= 8;
				decoder.Shift();
			}
			return bit;
		}
	}
}
