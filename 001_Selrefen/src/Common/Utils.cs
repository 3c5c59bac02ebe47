/*
 * Small helpers shared by all parts: string tests and parsing, the password form sent to a
 * Garrilin server, path helpers, process start, drive and network look-ups.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

using Selrefen.Compression;

namespace Selrefen.Common
{
	public class Utils
	{
		/// <summary>
		/// The key shared by client and server for the password form a client sends.
		/// </summary>
		private const string PasswordKey = "Selrefen, LLC";

		public static readonly object[] EmptyObjects = new object[0];

		private Utils()
		{
		}

		public static bool IsEmpty(string s)
		{
			return s == null || s.Length == 0;
		}

		public static string NotNull(string s)
		{
			return s == null ? "" : s;
		}

		public static bool Contains(string s, string part, bool ignoreCase)
		{
			if (s == null || part == null)
				return false;
			return s.IndexOf(part, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) >= 0;
		}

		public static bool TryParse(string s, out int value)
		{
			return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
		}

		public static int TryParse(string s, int defaultValue)
		{
			int value;
			return TryParse(s, out value) ? value : defaultValue;
		}

		/// <summary>
		/// The password as a client sends it and a server compares it: the same password always
		/// gives the same Base64 text.
		/// </summary>
		public static string EncryptedPassword(string password)
		{
			return Encryption.Encrypt(NotNull(password), PasswordKey);
		}

		/// <summary>
		/// True for a dotted IPv4 address of four numbers from 0 to 255.
		/// </summary>
		public static bool IsValidIPAddress(string s)
		{
			if (IsEmpty(s))
				return false;
			string[] parts = s.Split('.');
			if (parts.Length != 4)
				return false;
			foreach (string part in parts)
			{
				int n;
				if (part.Length == 0 || part.Length > 3 || !int.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out n) || n > 255)
					return false;
			}
			return true;
		}

		/// <summary>
		/// The first IPv4 address of this machine, one that is not the loopback address if there
		/// is one; null when none is found.
		/// </summary>
		public static string FindMyIPAddress()
		{
			IPAddress found = null;
			foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
			{
				if (address.AddressFamily != AddressFamily.InterNetwork)
					continue;
				if (!IPAddress.IsLoopback(address))
					return address.ToString();
				if (found == null)
					found = address;
			}
			return found == null ? null : found.ToString();
		}

		public static string EnsureTrailingBackslash(string path)
		{
			return FileArchive.EnsureTrailingBackslash(path);
		}

		public static string AbsolutePathToRelativePath(string absolutePath, string rootPath)
		{
			return FileArchive.AbsolutePathToRelativePath(absolutePath, rootPath);
		}

		/// <summary>
		/// Creates the folder of the file if it is missing and returns the file name.
		/// </summary>
		public static string EnsureFolderExists(string fileName)
		{
			string folder = Path.GetDirectoryName(fileName);
			if (!IsEmpty(folder))
				Directory.CreateDirectory(folder);
			return fileName;
		}

		/// <summary>
		/// Writes the value as four bytes, lowest first.
		/// </summary>
		public static void WriteInt32(Stream stream, int value)
		{
			stream.Write(BitConverter.GetBytes(value), 0, 4);
		}

		public static void Launch(string fileName, string arguments)
		{
			Process process = Process.Start(fileName, arguments);
			if (process != null)
				process.Dispose();
		}

		/// <summary>
		/// Frees unused memory; with collect set, runs the garbage collector and the pending
		/// finalizers first.
		/// </summary>
		public static void MinimizeMemoryUsage(bool collect)
		{
			if (collect)
			{
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
			GC.Collect();
		}

		/// <summary>
		/// The kind of drive that holds the path.
		/// </summary>
		public static DriveType GetDriveType(string path)
		{
			char separator = Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(path).TrimEnd(separator) + separator;
			DriveInfo drive = null;
			int rootLength = 0;
			foreach (DriveInfo d in DriveInfo.GetDrives())
			{
				string root = d.RootDirectory.FullName.TrimEnd(separator) + separator;
				if (root.Length > rootLength && fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
				{
					drive = d;
					rootLength = root.Length;
				}
			}
			if (drive == null)
				return DriveType.NoRoot;
			switch (drive.DriveType)
			{
				case System.IO.DriveType.Fixed:
					return DriveType.LocalDisk;
				case System.IO.DriveType.Network:
					return DriveType.Network;
				case System.IO.DriveType.Removable:
					return DriveType.Removable;
				case System.IO.DriveType.CDRom:
					return DriveType.CD;
				case System.IO.DriveType.Ram:
					return DriveType.RamDrive;
				case System.IO.DriveType.NoRootDirectory:
					return DriveType.NoRoot;
				default:
					return DriveType.Unknown;
			}
		}

		public static string ExecutablePath
		{
			get { return Application.ExecutablePath; }
		}

		public static string DefaultUserAgent
		{
			get { return string.Format("Mozilla/4.0 (compatible; {0} {1})", Application.ProductName, Application.ProductVersion); }
		}
	}
}
