using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Selrefen.Sounds.Win32 
{
  /// <summary>
  /// PlaySoundFlags enum defines possible flags that user may pass
  /// as parameters to Windows Api.PlaySound function.
  /// </summary>
  [Flags]
  public enum PlaySoundFlags : int 
  {
	SND_SYNC           = 0x0000,  // play synchronously (default)
	SND_ASYNC          = 0x0001,  // play asynchronously
	SND_NODEFAULT      = 0x0002,  // silence not default, if sound not found
	SND_MEMORY         = 0x0004,  // pszSound points to a memory file
	SND_LOOP           = 0x0008,  // loop the sound until next sndPlaySound
	SND_NOSTOP         = 0x0010,  // don't stop any currently playing sound
	SND_NOWAIT         = 0x00002000, // don't wait if the driver is busy
	SND_ALIAS          = 0x00010000, // name is a registry alias
	SND_ALIAS_ID       = 0x00110000, // alias is a predefined ID
	SND_FILENAME       = 0x00020000, // name is file name
	SND_RESOURCE       = 0x00040004, // name is resource name or atom
	SND_PURGE		   = 0x0040,     // purge non-static events for task
	SND_APPLICATION    = 0x0080      // look for application specific association
  }

  /// <summary>
  /// Declarations of the Windows sound playing API.
  /// </summary>
  public class Api
  {
	/// <summary>
	/// Play a sound from a local wave file
	/// </summary>
	/// <param name="pszSound">File name</param>
	/// <param name="hmod">Not used, specify IntPtr.Zero</param>
	/// <param name="fdwSound">Flags</param>
	/// <returns>Success</returns>
	[DllImport("winmm.dll")] 
	public static extern bool PlaySound(string pszSound, IntPtr hmod, 
	  PlaySoundFlags fdwSound);

	/// <summary>
	/// Play a sound that was previously loaded to memory using GCHandle.Alloc() 
	/// </summary>
	/// <param name="pszSound">Address of sound data in memory</param>
	/// <param name="hmod">Not used, specify IntPtr.Zero</param>
	/// <param name="fdwSound">Flags</param>
	/// <returns>Success</returns>	
	[DllImport("winmm.dll")] 
	public static extern bool PlaySound(
	IntPtr pszSound, 
	IntPtr hmod, 
	PlaySoundFlags fdwSound); 

	/// <summary>
	/// Sound from a byte array (absolutely not recommended as can be problematic due to array marshaling)
	/// </summary>
	[DllImport("winmm.dll")] 
	public static extern bool PlaySound(
        byte[] pszSound, 
		IntPtr hmod, 
		PlaySoundFlags fdwSound); 
  }
}
