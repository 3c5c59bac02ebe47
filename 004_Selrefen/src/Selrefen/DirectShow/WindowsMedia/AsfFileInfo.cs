using System;
using System.IO;

namespace Selrefen.DirectShow.WindowsMedia
{
	/// <summary>
	/// Reads the duration and video size from the header of an ASF file.
	/// </summary>
	public class AsfFileInfo
	{
		private string _FileName;	// the ffilename
		private TimeSpan _Duration = TimeSpan.FromSeconds(0);	// the duration of the ASF file (zero if can't read from file header)
		private int _Width = -1;		// width of the video content (-1 if not sure)
		private int _Height = -1;		// the height of the video content (-1) if not sure

		/// <summary>Create a new AsfFileInfo object. The file will be attempted to be read for information upon construction.</summary>
		/// <param name="fileName">The full path to the ASF file to open.</param>
		public AsfFileInfo ( string fileName )
		{
			_FileName = fileName;

			if ( File.Exists(_FileName) )
				ReadInfo();
		}

		/// <summary>Gets the file name that this information refers to.</summary>
		public string FileName { get { return _FileName; } }

		/// <summary>This will try to find GUIDs that we wish to read for information about the file.</summary>
		private void ReadInfo () 
		{
			//try and pass the header and any givens

			try
			{
				using ( FileStream fs = new FileStream(_FileName, FileMode.Open, FileAccess.Read, FileShare.Read) )
				{
					using ( BinaryReader tempReader = new BinaryReader(fs) )
					{
						Guid asfHeader;
						long lHeaderSize;
						int lHeaderChunks;

						asfHeader = ReadGuid(tempReader);
						if (asfHeader == guid_header)
						{
							lHeaderSize = tempReader.ReadInt64();
							lHeaderChunks = tempReader.ReadInt32();
							tempReader.ReadInt16();			// this would be the 'reserved' bits, but no use to us
						
							for (int i = 0; i<lHeaderChunks; i++)
							{
								asfHeader = ReadGuid(tempReader);
								lHeaderSize = tempReader.ReadInt64();

								ReadHeaderChunk(tempReader, asfHeader, lHeaderSize);
								
							}
						}
					}
				}
			}
			catch
			{
				_Width = -1;
				_Height = -1;
				_Duration = TimeSpan.FromSeconds(0);
			}
		}

		/// <summary>Read a GUID from a binary reader.</summary>
		private Guid ReadGuid ( BinaryReader reader )
		{
			byte[] bytes = reader.ReadBytes(16);
			if ( bytes == null || bytes.Length < 16 )
				return Guid.Empty;

			return new Guid(bytes);
		}

		/// <summary>Read a header chunk from a binary stream.</summary>
		private void ReadHeaderChunk ( BinaryReader reader, Guid g, long len )
		{
			if ( g == guid_file_header )
				ReadFileInfo(reader, len);
			else if ( g == guid_stream_header )
				ReadStreamInfo(reader, len);
			else
                reader.BaseStream.Seek(len - 24, SeekOrigin.Current);
		} // ReadHeaderChunk

		#region Properties


		/// <summary>The duration of the content in the file, or zero seconds if not know.</summary>
		public TimeSpan Duration
		{
			get { return _Duration; }
		}

		/// <summary>The video size, or -1 if not known.  Note that this is not true if the ASF contains an audio stream.</summary>
		public int Width
		{
			get { return _Width; }
		}

		/// <summary>The Video size, or -1 if not known.  Note that this is not true if the ASF contains an audio stream.</summary>
		public int Height
		{
			get { return _Height; }
		}

		#endregion

		#region Information Extraction

		/// <summary>Get file info information from a header.</summary>
		private void ReadFileInfo ( BinaryReader reader, long headerLen )
		{
			reader.BaseStream.Seek(40, SeekOrigin.Current);
			long lPlayDuration, lPreroll;

            lPlayDuration = reader.ReadInt64();		// the file duration is the play duration plus preroll
			reader.ReadInt64();			// this would be the 'send duration'
			lPreroll = reader.ReadInt32();

			_Duration = TimeSpan.FromSeconds( (lPlayDuration / 10000000.0) - (lPreroll / 1000.0) );

			reader.BaseStream.Seek(20, SeekOrigin.Current);
		}

		/// <summary>Get stream information from a reader.</summary>
		private void ReadStreamInfo ( BinaryReader reader, long len )
		{
			Guid type = ReadGuid(reader);

			if ( type == guid_video_stream )
			{
				long presize = reader.BaseStream.Position;
				reader.BaseStream.Seek(38, SeekOrigin.Current);
				_Width = reader.ReadInt32();
				_Height = reader.ReadInt32();

                reader.BaseStream.Seek(len - (reader.BaseStream.Position - presize) - 16 - 24, SeekOrigin.Current);
			}
			else
                reader.BaseStream.Seek(len - 16 - 24, SeekOrigin.Current);
		}


		#endregion


		#region GUIDs

		private static Guid guid_audio_stream = new Guid(0xF8699E40, 0x5B4D, 0x11CF, 0xA8, 0xFD, 0x00, 0x80, 0x5F, 0x5C, 0x44, 0x2B);
		private static Guid guid_video_stream = new Guid(0xBC19EFC0, 0x5B4D, 0x11CF, 0xA8, 0xFD, 0x00, 0x80, 0x5F, 0x5C, 0x44, 0x2B);
		private static Guid guid_audio_conceal_none = new Guid( 0x49F1A440, 0x4ECE, 0x11D0, 0xA3, 0xAC, 0x00, 0xA0, 0xC9, 0x03, 0x48, 0xF6);
		private static Guid guid_audio_conceal_interleave = new Guid(0xBFC3CD50, 0x618F, 0x11CF, 0x8B, 0xB2, 0x00, 0xAA, 0x00, 0xB4, 0xE2, 0x20);
		private static Guid guid_header = new Guid(0x75B22630, 0x668E, 0x11CF, 0xA6, 0xD9, 0x00, 0xAA, 0x00, 0x62, 0xCE, 0x6C);
		private static Guid guid_data_chunk = new Guid(0x75B22636, 0x668E, 0x11CF, 0xA6, 0xD9, 0x00, 0xAA, 0x00, 0x62, 0xCE, 0x6C);
		private static Guid guid_index_chunk = new Guid(0x33000890, 0xE5B1, 0x11CF, 0x89, 0xF4, 0x00, 0xA0, 0xC9, 0x03, 0x49, 0xCB);
		private static Guid guid_stream_header = new Guid(0xB7DC0791, 0xA9B7, 0x11CF, 0x8E, 0xE6, 0x00, 0xC0, 0x0C, 0x20, 0x53, 0x65);
		private static Guid guid_header_2_0 = new Guid(0xd6e229d5, 0x35da, 0x11d1, 0x90, 0x34, 0x00, 0xa0, 0xc9, 0x03, 0x49, 0xbe);
		private static Guid guid_file_header = new Guid(0x8CABDCA1, 0xA947, 0x11CF, 0x8E, 0xE4, 0x00, 0xC0, 0x0C, 0x20, 0x53, 0x65);

		#endregion
	}
}
