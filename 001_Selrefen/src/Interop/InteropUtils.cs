/*
 * Helpers that reach into the operating system: the size of a folder tree (a calculation that a shutdown
 * can stop part way), the icon of a program file and the documents folder shared by all users.
 */
using System;
using System.Drawing;
using System.IO;

namespace Selrefen.Interop
{
	public class InteropUtils
	{
		static volatile int _Calculation; /// Changed by StopCalculation; a calculation begun under another value stops.

		private InteropUtils()
		{
		}

		/// <summary>
		/// Stops the file size calculations running now; they return what they have counted so far.
		/// </summary>
		public static void StopCalculation()
		{
			_Calculation++;
		}

		/// <summary>
		/// Adds up the sizes of the files in a folder, and in its subfolders when recursive is set.
		/// </summary>
		public static long TotalFileSize(string path, bool recursive)
		{
			return TotalFileSize(new DirectoryInfo(path), recursive, _Calculation);
		}

		private static long TotalFileSize(DirectoryInfo directory, bool recursive, int calculation)
		{
			long total = 0;
			if (!directory.Exists)
				return total;
			foreach (FileInfo file in directory.GetFiles())
			{
				if (calculation != _Calculation)
					return total;
				total += file.Length;
			}
			if (recursive)
				foreach (DirectoryInfo subDirectory in directory.GetDirectories())
					total += TotalFileSize(subDirectory, true, calculation);
			return total;
		}

		/// <summary>
		/// Returns the icon the shell shows for the file; the caller disposes it.
		/// </summary>
		public static Icon FindIcon(string fileName)
		{
			return (Icon)Icon.ExtractAssociatedIcon(fileName).Clone();
		}

		/// <summary>
		/// The documents folder shared by all users (the common application data folder where there is none).
		/// </summary>
		public static string SharedDocuments
		{
			get
			{
				string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
				return path != "" ? path : Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			}
		}
	}
}
