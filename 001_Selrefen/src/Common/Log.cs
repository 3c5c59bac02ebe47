/*
 * A named text log ("Errors", "ServerNetwork", "Events"...) appended to <name>.log in the folder
 * Selrefen/<Product> of the user's local application data. Product is the name of the program
 * unless the program sets another. Each line starts with the time it was written; writes from
 * several threads do not mix.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Selrefen.Common
{
	public class Log : IDisposable
	{
		private static object _Lock = new object();
		private static string _Product;

		private string _FileName;

		private Log(string fileName)
		{
			_FileName = fileName;
		}

		/// <summary>
		/// The product whose folder holds the logs.
		/// </summary>
		public static string Product
		{
			get
			{
				if (_Product == null)
				{
					Assembly entry = Assembly.GetEntryAssembly();
					return entry != null ? entry.GetName().Name : "Selrefen";
				}
				return _Product;
			}
			set { _Product = value; }
		}

		private static string Folder
		{
			get { return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Selrefen"), Product); }
		}

		public static Log Open(string name)
		{
			return new Log(Path.Combine(Folder, name + ".log"));
		}

		public void WriteLine(string format, params object[] args)
		{
			string text = args != null && args.Length > 0 ? string.Format(format, args) : format;
			string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, text, Environment.NewLine);
			byte[] data = Encoding.UTF8.GetBytes(line);
			lock (_Lock)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(_FileName));
				using (FileStream stream = new FileStream(_FileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
					stream.Write(data, 0, data.Length);
			}
		}

		/// <summary>
		/// Each line is written through at once, so nothing stays open.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
