/*
 * Computes HMAC-MD5 as a KeyedHashAlgorithm. One MD5 instance hashes the padded key followed by
 * the message (the inner hash), and a second hashes the other padded key followed by the inner
 * digest (the outer hash). Mail uses it to answer CRAM-MD5 challenges.
 */
using System.Security.Cryptography;

namespace Selrefen.Mail
{
	/// <summary>
	/// Keyed-Hashing Message Authentication Code (HMAC) built on MD5.
	/// </summary>
	public class HMACMD5 : KeyedHashAlgorithm
	{
		private bool _bHashing;
		private MD5 _hash1, _hash2;
		private byte[] _rgbInner, _rgbOuter;

		public HMACMD5(byte[] rgbKey)
		{
			_bHashing = false;
			_rgbInner = new byte[64];
			_rgbOuter = new byte[64];
			HashSizeValue = 128;
			_hash1 = MD5.Create();
			_hash2 = MD5.Create();

			// Keys longer than the 64-byte MD5 block are replaced by their 16-byte digest. Shorter
			// keys act as if zero-padded, since only KeyValue.Length bytes are XORed into the pads
			// below.
			if (rgbKey.Length > 64)
			{
				KeyValue = _hash1.ComputeHash(rgbKey);
			}
			else
			{
				KeyValue = (byte[])rgbKey.Clone();
			}

			int i = 0;
			for (i = 0; i < 64; i++)
			{
				_rgbInner[i] = 0x36;
				_rgbOuter[i] = 0x5C;
			}
			for (i = 0; i < KeyValue.Length; i++)
			{
				_rgbInner[i] = (byte)(_rgbInner[i] ^ KeyValue[i]);
				_rgbOuter[i] = (byte)(_rgbOuter[i] ^ KeyValue[i]);
			}
		}

		protected override void HashCore(byte[] rgb, int ib, int cb)
		{
			// The inner pad is fed only once, before the first data block, so data passed over
			// several calls is hashed as one message.
			if (!_bHashing)
			{
				//start hash calc with inner key
				_hash1.TransformBlock(_rgbInner, 0, 64, _rgbInner, 0);
				_bHashing = true;
			}
			_hash1.TransformBlock(rgb, ib, cb, rgb, ib);
		}

		protected override byte[] HashFinal()
		{
			// Covers an empty message, where HashCore never ran and the inner pad has not yet been
			// fed.
			if (!_bHashing)
			{
				//start hash calc with inner key
				_hash1.TransformBlock(_rgbInner, 0, 64, _rgbInner, 0);
				_bHashing = true;
			}
			_hash1.TransformFinalBlock(new byte[0], 0, 0);
			//change to outer key because inner is result
			_hash2.TransformBlock(_rgbOuter, 0, 64, _rgbOuter, 0);
			_hash2.TransformFinalBlock(_hash1.Hash, 0, _hash1.Hash.Length);
			// Clearing the flag makes the next message start with the inner pad again.
			_bHashing = false;
			return _hash2.Hash;
		}

		public override void Initialize()
		{
			_hash1.Initialize();
			_hash2.Initialize();
			_bHashing = false;
		}
	}
}
