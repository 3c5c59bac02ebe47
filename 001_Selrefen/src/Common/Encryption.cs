/*
 * Symmetric encryption keyed by a text key: AES (Rijndael, 128-bit blocks) in CBC mode with PKCS7
 * padding, the 256-bit key and the IV derived from the key text. The same text and key always
 * give the same cipher text. Decrypting with another key, or data that this class did not write,
 * throws a CryptographicException (or a FormatException for text that is not Base64).
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Selrefen.Common
{
	public class Encryption
	{
		private Encryption()
		{
		}

		private static SymmetricAlgorithm CreateCipher(string key)
		{
			byte[] keyBytes = Encoding.UTF8.GetBytes(key);
			SymmetricAlgorithm cipher = Rijndael.Create();
			cipher.Mode = CipherMode.CBC;
			cipher.Padding = PaddingMode.PKCS7;
			using (SHA256 sha = SHA256.Create())
				cipher.Key = sha.ComputeHash(keyBytes);
			using (MD5 md5 = MD5.Create())
				cipher.IV = md5.ComputeHash(keyBytes);
			return cipher;
		}

		private static byte[] Transform(byte[] data, string key, bool encrypt)
		{
			using (SymmetricAlgorithm cipher = CreateCipher(key))
			using (ICryptoTransform transform = encrypt ? cipher.CreateEncryptor() : cipher.CreateDecryptor())
				return transform.TransformFinalBlock(data, 0, data.Length);
		}

		private static void Transform(string inFile, string outFile, string key, bool encrypt)
		{
			using (SymmetricAlgorithm cipher = CreateCipher(key))
			using (ICryptoTransform transform = encrypt ? cipher.CreateEncryptor() : cipher.CreateDecryptor())
			using (FileStream input = File.OpenRead(inFile))
			using (FileStream output = File.Create(outFile))
			using (CryptoStream crypto = new CryptoStream(output, transform, CryptoStreamMode.Write))
			{
				byte[] buffer = new byte[4096];
				int read;
				while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
					crypto.Write(buffer, 0, read);
				crypto.FlushFinalBlock();
			}
		}

		public static byte[] Encrypt(byte[] data, string key)
		{
			return Transform(data, key, true);
		}

		public static byte[] Decrypt(byte[] data, string key)
		{
			return Transform(data, key, false);
		}

		/// <summary>
		/// Encrypts a text and returns the cipher text as Base64.
		/// </summary>
		public static string Encrypt(string text, string key)
		{
			return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(text), key));
		}

		/// <summary>
		/// Decrypts Base64 cipher text written by Encrypt(string, string).
		/// </summary>
		public static string Decrypt(string base64, string key)
		{
			return DecryptBytes(Convert.FromBase64String(base64), key);
		}

		/// <summary>
		/// Decrypts cipher bytes into the text they hold.
		/// </summary>
		public static string DecryptBytes(byte[] data, string key)
		{
			return Encoding.UTF8.GetString(Decrypt(data, key));
		}

		public static void Encrypt(string inFile, string outFile, string key)
		{
			Transform(inFile, outFile, key, true);
		}

		public static void Decrypt(string inFile, string outFile, string key)
		{
			Transform(inFile, outFile, key, false);
		}
	}
}
