/*
 * Four factory classes each pair a fixed COM class id with CreateInstance from ComImportClass and
 * cast the result to a DirectShow interface. The as cast gives null instead of throwing when the
 * created object lacks that interface, so callers must check for null.
 */
using System;
using System.Runtime.InteropServices;

namespace Selrefen.DirectShow
{
  /// <summary>Wrapper class for a System Device Enumerator.</summary>
  public class SystemDeviceEnum : ComImportClass
  {
    private static readonly Guid Clsid = new Guid(0x62be5d10, 0x60eb, 0x11d0, 0xbd, 0x3b, 0x00, 0xa0, 0xc9, 0x11, 0xce, 0x86);
    /// <summary>
    /// Returns null when the object does not implement ICreateDevEnum; the same holds for the other
    /// three Create methods with their own interfaces.
    /// </summary>
    public static ICreateDevEnum Create () { return CreateInstance(Clsid) as ICreateDevEnum; }
  }

  /// <summary>Wrapper class for a Filter Graph.</summary>
  public class FilterGraph : ComImportClass
  {
    private static readonly Guid Clsid = new Guid(0xe436ebb3, 0x524f, 0x11ce, 0x9f, 0x53, 0x00, 0x20, 0xaf, 0x0b, 0xa7, 0x70);
    public static IGraphBuilder Create () { return CreateInstance(Clsid) as IGraphBuilder; }
  }

  /// <summary>Wrapper class for a CaptureGraphBuilder2.</summary>
  public class CaptureGraphBuilder2 : ComImportClass
  {
    private static readonly Guid Clsid = new Guid(0xBF87B6E1, 0x8C27, 0x11D0, 0xB3, 0xF0, 0x00, 0xAA, 0x00, 0x37, 0x61, 0xC5);
    public static ICaptureGraphBuilder2 Create () { return CreateInstance(Clsid) as ICaptureGraphBuilder2; }
  } // CaptureGraphBuilder2

  /// <summary>Wrapper class for an SampleGrabber.</summary>
  public class SampleGrabber : ComImportClass
  {
    private static readonly Guid Clsid = new Guid(0xC1F400A0, 0x3F08, 0x11d3, 0x9F, 0x0B, 0x00, 0x60, 0x08, 0x03, 0x9E, 0x37);
    public static ISampleGrabber Create () { return CreateInstance(Clsid) as ISampleGrabber; }
  } // SampleGrabber
}
