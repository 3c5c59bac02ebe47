/*
 * Walks the sub-folders of a folder one at a time, in name order.
 */
using System;
using System.IO;

namespace Selrefen.Common
{
	public class DirectoryEnumerator : IDisposable
	{
		private string[] _Folders;
		private int _Index;

		public DirectoryEnumerator(string path)
		{
			_Folders = Directory.GetDirectories(path);
			Array.Sort(_Folders, StringComparer.Ordinal);
		}

		/// <summary>
		/// Gives the full path and the name of the next sub-folder; false when there is none left.
		/// </summary>
		public bool Next(ref string path, ref string name)
		{
			if (_Index >= _Folders.Length)
				return false;
			path = _Folders[_Index++];
			name = Path.GetFileName(path);
			return true;
		}

		public void Dispose()
		{
			_Folders = new string[0];
		}
	}
}
