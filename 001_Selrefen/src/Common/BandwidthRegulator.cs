/*
 * Brackets every network read and write of the programs (sockets, mail, downloads, web
 * publishing). No limit is set anywhere, so a transfer never has to wait.
 */
using System;
using System.IO;

namespace Selrefen.Common
{
	public class BandwidthRegulator
	{
		private BandwidthRegulator()
		{
		}

		public static void BeginSend()
		{
		}

		public static void EndSend(int bytes)
		{
		}

		public static void EndSend(Stream stream, int bytes)
		{
		}

		public static void BeginReceive()
		{
		}

		public static void EndReceive(int bytes)
		{
		}

		public static void Reset()
		{
		}
	}
}
