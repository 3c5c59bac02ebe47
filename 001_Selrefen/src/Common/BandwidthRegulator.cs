/*
 * Brackets every network read and write of the programs (sockets, mail, downloads, web
 * publishing) and counts the bytes sent and received since the last Reset. No limit is set
 * anywhere, so a transfer never has to wait.
 */
using System;
using System.IO;

namespace Selrefen.Common
{
	public class BandwidthRegulator
	{
		private static object _Lock = new object();
		private static long _BytesSent;
		private static long _BytesReceived;

		private BandwidthRegulator()
		{
		}

		public static void BeginSend()
		{
		}

		public static void EndSend(int bytes)
		{
			lock (_Lock)
				_BytesSent += bytes;
		}

		public static void EndSend(Stream stream, int bytes)
		{
			EndSend(bytes);
		}

		public static void BeginReceive()
		{
		}

		public static void EndReceive(int bytes)
		{
			lock (_Lock)
				_BytesReceived += bytes;
		}

		public static void Reset()
		{
			lock (_Lock)
			{
				_BytesSent = 0;
				_BytesReceived = 0;
			}
		}
	}
}
