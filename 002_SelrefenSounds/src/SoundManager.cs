using System.Collections;
using System.IO;
using System.Reflection;
using System;
using Selrefen.Sounds.Win32;
using System.Runtime.InteropServices;

namespace Selrefen.Sounds 
{
	/// <summary>
	/// SoundManager plays wave sound files either from disk or from resources
	/// </summary>
	public class SoundManager
	{
		/// <summary>
		/// (Private) SoundData container class
		/// </summary>
		private class SoundData 
		{
			private byte[] _Data;		// Holds raw sound data from resource file
			private GCHandle _GC;		// Internal .NET handle of the data buffer

			/// <summary>
			/// Constructor
			/// </summary>
			public SoundData(byte[] data) 
			{
				_Data = data;
			}

			/// <summary>
			/// Pin sound data memory buffer and return its address
			/// </summary>
			public IntPtr Lock() 
			{
				if (!_GC.IsAllocated) 
				{
					_GC = GCHandle.Alloc(_Data, GCHandleType.Pinned);
				}
				return _GC.AddrOfPinnedObject();
			}

			/// <summary>
			/// Unpin a memory buffer that was previously Lock()ed
			/// </summary>
			public void Release() 
			{
				if (!_GC.IsAllocated) 
				{
					return;
				}
				_GC.Free();
			}

			public byte[] Data {
				get {
					return _Data;
				}
			}

		} //eof class SoundData

		
		/// <summary>
		/// Private constructor - SoundManager only exposes static members and should never be instanced by the user 
		/// </summary>
		private SoundManager() 
		{
		}


		/// <summary>
		/// Loaded sounds are cached in this table
		/// </summary>
		static Hashtable _Sounds = new Hashtable();


		/// <summary>
		/// Play a named sound located in an external resource file
		/// --> Syntax: PlaySound(type, resourceName) 
		/// type: type from the same assembly as the needed sound file
		/// resourceName: resource name (without namespace part)
		/// </summary>
		/// <param name="resourceName">sound file resource name</param>
		public static void PlaySound(Type type, string resourceName) 
		{

			if ((resourceName == "") || (resourceName == null))
				return;

			string ResourceFullName = type.FullName + Type.Delimiter + resourceName;
			SoundData data = (SoundData) _Sounds[ResourceFullName];
			if (data == null) 
			{
				byte[] buf = LoadSound(type, resourceName);
				if (buf != null) 
				{
					data = new SoundData(buf);
					_Sounds[ResourceFullName] = data;
				}
			}
			if (data != null) 
				PlaySoundData(data);

		}

		/// <summary>
		/// Plays a named sound from a resource of this assembly or, failing that, from a local wave file
		/// </summary>
		/// <param name="fileName">Wave file name</param>
		public static void PlaySound(string fileName) 
		{
			if ((fileName == "") || (fileName == null))
				return;

			SoundData data = (SoundData) _Sounds[fileName];
			if (data == null) 
			{
				byte[] buf = LoadSound(fileName);
				if (buf != null) 
				{
					data = new SoundData(buf);
					_Sounds[fileName] = data;
				}
			}
			if (data != null) 
			{
				PlaySoundData(data);
			} 
			else 
			{
				Api.PlaySound(fileName, IntPtr.Zero,
					PlaySoundFlags.SND_ASYNC | PlaySoundFlags.SND_NOWAIT | PlaySoundFlags.SND_FILENAME);
			}
		}

		/// <summary>
		/// Plays a named sound located from a Sound object
		/// </summary>
		/// <param name="data">sound file as a Sound data object</param>
		private static void PlaySoundData(SoundData data)
		{
			// Lock this sound buffer
			IntPtr BufferAddress = data.Lock();

			// Call Windows play sound API
			Api.PlaySound(BufferAddress, IntPtr.Zero, PlaySoundFlags.SND_ASYNC | PlaySoundFlags.SND_MEMORY | PlaySoundFlags.SND_NOWAIT);

			// Make previously played sounds available for collecting
			UnlockOthers(data);
		}

		/// <summary>
		/// Get names of all sound resources built in this assembly
		/// </summary>
		public static string[] AllSounds() 
		{
			return Assembly.GetExecutingAssembly().GetManifestResourceNames();
		}

		/// <summary>
		/// Make all sounds collectible that are not currently in lock mode
		/// Should always be called after PlaySoundData
		/// --> Syntax: UnlockOthers(locked) 
		/// locked: the sound who is currently locked
		/// </summary>
		private static void UnlockOthers(SoundData locked) 
		{
			foreach (SoundData data in _Sounds.Values) 
			{
				if (data != locked)
					data.Release();
			}
		}

		/// <summary>
		/// (Private) Load a sound resource to memory
		/// </summary>
		/// <param name="resourceName">Sound resource name</param>
		private static byte[] LoadSound(string resourceName) 
		{
			// Get named resource from DLL resource
			Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
			
			if (stream == null) {
				return null;
			}

			byte[] buf = new byte[stream.Length];
			stream.Read(buf, 0, buf.Length);			
			stream.Close();
			return buf;
		}		

		/// <summary>
		/// (Private) Load a sound resource to memory
		/// </summary>
		/// <param name="resourceName">Sound resource name</param>
		private static byte[] LoadSound(Type type, string resourceName) 
		{
			// Get named resource from DLL resource
			Stream stream = type.Assembly.GetManifestResourceStream(type.Namespace + Type.Delimiter + resourceName);
			
			if (stream == null) {
				return null;
			}
			byte[] buf = new byte[stream.Length];
			stream.Read(buf, 0, buf.Length);			
			stream.Close();
			return buf;
		}		
	}
}
