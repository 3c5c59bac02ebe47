using System;
using System.Collections;
using System.IO;
using System.Text;
using SevenZip;
using SevenZip.Compression.LZMA;

namespace Selrefen.Compression
{
	/// <summary>
	/// This is a file archive. An archive may contain zero or more files. There are methods that write an
	/// archive to the file system, and to read archives from the file system.
	/// 
	/// Each file that you add to the archive may be from any location. When writing the archive, the file
	/// paths are normalized to a relative path, relative to the RootPath property (which is passed to the
	/// constructor). When an archive is read, the relative file paths are resolved relative to the RootPath property.
	/// 
	/// Since each file may be a different path, there are static utility functions to calculate relatively rooted paths.
	/// </summary>
	public class FileArchive
	{
		private const uint
			Magic		=0xFEEDBEEF; /// Identifies an archive.
		private string
			_RootPath;
		/// <summary>
		/// List of the full file names of the files in this archive.
		/// </summary>
		private ArrayList
			_Files		=new ArrayList();
		
		/// <summary>
		/// Initializes a new FileArchive. A file archive may contain a collection of zero or more files. There are methods
		/// to write the archive to the file system, and to read archives from the file system.
		/// 
		/// Each file that you add to the archive may come from anywhere. When you write the archive, the full filename of
		/// each file gets normalized to a relative name, and stored in the archive, relative to the rootPath parameter.
		/// </summary>
		/// <param name="rootPath">The root folder, to which all file paths in the archives are relative.</param>
		public FileArchive(string rootPath)
		{
			_RootPath = rootPath;
		}

		/// <summary>
		/// Adds a file to this archive.
		/// </summary>
		/// <param name="fileName">The full (absolute) filename of the file to add.</param>
		public void AddFile(string fileName)
		{
			if (!File.Exists(fileName))
				return;
			_Files.Add(fileName);
		}
		/// <summary>
		/// Adds a collections of files in the specified path to this archive.
		/// </summary>
		/// <param name="path">The search folder to look for these files in.</param>
		/// <param name="searchPattern">The search pattern (such as *.* or *.txt) used to find files to add.</param>
		public void AddFiles(string path, string searchPattern)
		{
			if (!Directory.Exists(path))
				return;
			string[] allFiles = Directory.GetFiles(path, searchPattern);
			foreach (string fileName in allFiles)
				AddFile(fileName);
		}
		/// <summary>
		/// Ensures that the passed in path ends in a trailing directory separator (a backslash on Windows).
		/// </summary>
		public static string EnsureTrailingBackslash(string path)
		{
			if (path == null || path == "")
				return Path.DirectorySeparatorChar.ToString();
			if (path[path.Length - 1] != Path.DirectorySeparatorChar)
				return path + Path.DirectorySeparatorChar;
			return path;
		}
		/// <summary>
		/// Given an absolute path and a root path, resolves the relative path from the root path to the absolute path.
		/// For example,
		///		FileArchive.AbsolutePathToRelativePath("e:\\My Documents\\My Archives\\My Stuff\\test.txt", "e:\\My Documents\\")
		/// would return
		///		"My Archives\\My Stuff\\test.txt"
		/// </summary>
		public static string AbsolutePathToRelativePath(string absolutePath, string rootPath)
		{
			if (absolutePath == "" || absolutePath == null)
				return "";
			rootPath = EnsureTrailingBackslash(rootPath);
			System.Uri r = new Uri(rootPath);
			System.Uri abs = new Uri(absolutePath);
			return Uri.UnescapeDataString(r.MakeRelativeUri(abs).ToString()).Replace('/', Path.DirectorySeparatorChar);
		}
		/// <summary>
		/// The number of files in this archive.
		/// </summary>
		public int FileCount
		{
			get { return _Files.Count; }
		}
		/// <summary>
		/// Writes the files contained in this archive into the specified file. The destination file will be overwritten
		/// if it already exists.
		/// </summary>
		/// <param name="destinationFileName">The file to write the archive to.</param>
		public void Write(string destinationFileName)
		{
			if (_Files.Count == 0)
				return;
			try
			{
				byte[] buffer = new byte[65536];
				string destinationPartFileName = Path.Combine(Path.GetTempPath(),  Path.GetFileName(destinationFileName) + ".part");
				try
				{
					using (System.IO.FileStream fo = System.IO.File.Create(destinationPartFileName))
						using (BinaryWriter bw = new BinaryWriter(fo, Encoding.Unicode))
					{
						bw.Write(Magic);
						bw.Write(_Files.Count);
						foreach (string fileName in _Files)
						{
							string relativeFileName = AbsolutePathToRelativePath(fileName, _RootPath);
							bw.Write(relativeFileName);
							try
							{
								long length = new System.IO.FileInfo(fileName).Length;
								using (System.IO.FileStream fs = System.IO.File.OpenRead(fileName))
								{
									bw.Write(length);
									while (length > 0L)
									{
										int kBufferSize = length > buffer.Length ? buffer.Length : (int)length;
										kBufferSize = fs.Read(buffer, 0, kBufferSize);
										bw.Write(buffer, 0, kBufferSize);
										length -= kBufferSize;
									}
								}
							}
							catch (Exception error)
							{
								byte[] errorBytes = System.Text.Encoding.ASCII.GetBytes(error.Message);
								bw.Write((long)errorBytes.LongLength);
								bw.Write(errorBytes, 0, errorBytes.Length);
							}
						}
					}
					Encode(destinationPartFileName, destinationFileName);
				}
				finally
				{
					File.Delete(destinationPartFileName);
				}
			}
			catch (Exception e)
			{
				Common.GlobalExceptionHandler.LogException("Could not create file archive.", e, true);
			}
		}


		private void Encode(string sourceFile, string destFile)
		{
			using (System.IO.FileStream input = System.IO.File.OpenRead(sourceFile))
			{
				using (System.IO.FileStream output = System.IO.File.Create(destFile))
					Encode(input, output);
			}
		}
		private void Encode(Stream sourceStream, Stream destStream)
		{
			CoderPropID[] propIDs = 
				{
					CoderPropID.DictionarySize,
					CoderPropID.PosStateBits,
					CoderPropID.LitContextBits,
					CoderPropID.LitPosBits,
					CoderPropID.Algorithm,
					CoderPropID.NumFastBytes,
					CoderPropID.MatchFinder,
					CoderPropID.EndMarker
				};
			object[] properties = 
				{
					(Int32)(4096),
					(Int32)(2),
					(Int32)(3),
					(Int32)(0),
					(Int32)(0),
					(Int32)(5),
					"bt2",
					false
				};
			SevenZip.Compression.LZMA.Encoder encoder = new SevenZip.Compression.LZMA.Encoder();
			encoder.SetCoderProperties(propIDs, properties);
			encoder.WriteCoderProperties(destStream);
			long fileSize;
			fileSize = sourceStream.Length;
			for (int i = 0; i < 8; i++)
				destStream.WriteByte((Byte)(fileSize >> (8 * i)));
			encoder.Code(sourceStream, destStream, -1, -1, null);
		}
		/// <summary>
		/// Determines if the specified file name is a valid file archive that can be read from the file system.
		/// </summary>
		/// <param name="sourceFileName">The file to test.</param>
		/// <returns>True if the file is a valid archive file, or false otherwise.</returns>
		public static bool CanRead(string sourceFileName)
		{
			if (!File.Exists(sourceFileName))
				// Obviously we can't read it.
				return false;
			try
			{
				// Check the magic header at the start of the compressed data, see if it is valid.
				using (System.IO.FileStream fs = System.IO.File.OpenRead(sourceFileName))
				using (MemoryStream header = new MemoryStream())
				using (BinaryReader br = new BinaryReader(header, Encoding.Unicode))
				{
					Decode(fs, header, 4);
					header.Position = 0;
					uint magic = br.ReadUInt32();
					if (magic != Magic)
						return false;
				}
			}
			catch
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Reads an archive from the file system, and writes the files to the specified location on the file system. Any files
		/// resolve in relative paths to the specified destinationPath parameter.
		/// </summary>
		/// <param name="sourceFileName">The archive file that contains the files to read.</param>
		/// <param name="destinationPath">The location to extract the files to. Relative paths in the file are relative to this path.</param>
		/// <returns>A new FileArchive containing the files, or null if we failed to read the archive..</returns>
		public static FileArchive Read(string sourceFileName, string destinationPath)
		{
			try
			{
				string tempFile = Path.GetTempFileName();
				try
				{
					Decode(sourceFileName, tempFile);
					byte[] buffer = new byte[65536];
					using (System.IO.FileStream fr = System.IO.File.OpenRead(tempFile))
					using (BinaryReader br = new BinaryReader(fr, Encoding.Unicode))
					{
						uint magic = br.ReadUInt32();
						if (magic != Magic)
							return null;
						FileArchive fa = new FileArchive(destinationPath);
						string rootFullPath = EnsureTrailingBackslash(Path.GetFullPath(destinationPath == "" ? "." : destinationPath));
						int fileCount = br.ReadInt32();
						while (fileCount --> 0)
						{
							string relativeFileName = br.ReadString();
							long length = br.ReadInt64();
							// Remove leading relative paths (..\)
							while (relativeFileName.IndexOf("..\\") == 0)
								relativeFileName = relativeFileName.Substring(3, relativeFileName.Length - 3);
							relativeFileName = relativeFileName.Replace('\\', Path.DirectorySeparatorChar);
							string fileName = Path.Combine(destinationPath, relativeFileName);
							// Entries that resolve outside of the destination folder are read past, but not written.
							bool insideRoot = Path.GetFullPath(fileName).StartsWith(rootFullPath, StringComparison.OrdinalIgnoreCase);
							if (insideRoot)
							{
								Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
								fa._Files.Add(fileName);
							}
							using (System.IO.Stream fo = insideRoot ? (System.IO.Stream)System.IO.File.Create(fileName) : System.IO.Stream.Null)
								while (length > 0)
								{
									int kBufferSize = length > buffer.Length ? buffer.Length : (int)length;
									kBufferSize = br.Read(buffer, 0, kBufferSize);
									if (kBufferSize == 0)
										// then nothing could be read.
										break;
									fo.Write(buffer, 0, kBufferSize);
									length -= kBufferSize;
								}
						}
						return fa;
					}
				}
				finally
				{
					File.Delete(tempFile);
				}
			}
			catch
			{
			}
			return null;
		}

		private static void Decode(string sourceFile, string destFile)
		{
			using (System.IO.Stream input = File.OpenRead(sourceFile))
			{
				using (System.IO.Stream output = File.Create(destFile))
					Decode(input, output);
			}
		}
		private static void Decode(Stream sourceStream, Stream destStream, long maxSize = long.MaxValue)
		{
			Byte[] properties = new Byte[5];
			if (sourceStream.Read(properties, 0, 5) != 5)
				throw (new Exception("input .lzma is too short"));
			SevenZip.Compression.LZMA.Decoder decoder = new SevenZip.Compression.LZMA.Decoder();
			decoder.SetDecoderProperties(properties);
			long outSize = 0;
			for (int i = 0; i < 8; i++)
			{
				int v = sourceStream.ReadByte();
				if (v < 0)
					throw(new Exception("Can't Read 1"));
				outSize |= ((long)(byte)v) << (8 * i);
			}
			long compressedSize = sourceStream.Length - sourceStream.Position;
			decoder.Code(sourceStream, destStream, compressedSize, Math.Min(outSize, maxSize), null);
		}
	}
}
