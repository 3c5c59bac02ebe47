using System;
using System.Runtime.InteropServices;

namespace Selrefen.DirectShow
{
  /// <summary>Describes the format of a media stream according to the direct show specification.</summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct AMMediaType
  {
    public Guid MajorType;
    public Guid SubType;
    [MarshalAs(UnmanagedType.Bool)] public bool FixedSizeSamples;
    [MarshalAs(UnmanagedType.Bool)] public bool TemporalCompression;
    public int SampleSize;
    public Guid FormatType;
    public IntPtr UnkPtr;			// IUnknown pointer, should be null
    public int FormatSize;
    public IntPtr FormatPtr;			// Pointer to a block of format data appropriate for the majortype

    /// <summary>Convenience constructor to initilialize most members.</summary>
    public AMMediaType ( Guid majorType, Guid subType, Guid formatType )
    {
      MajorType = majorType;
      SubType = subType;
      FormatType = formatType;
      FixedSizeSamples = false;
      TemporalCompression = false;
      SampleSize = 0;

      // generics
      FormatSize = 0;
      UnkPtr = IntPtr.Zero;
      FormatPtr = IntPtr.Zero;
    }
  }
}
