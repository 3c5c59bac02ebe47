/*
 * Windows Media Format interfaces that ObjectConstruction creates, declared by their interface ids
 * only: nothing in the program calls their methods (events are written by the stand-in writer in
 * stubs/, not through Windows Media).
 */
using System;
using System.Runtime.InteropServices;

namespace Selrefen.DirectShow.WindowsMedia
{
	[ComImport, Guid("96406BD4-2B2B-11d3-B36B-00C04F6108FF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IWMWriter
	{
	}

	[ComImport, Guid("d16679f2-6ca0-472d-8d31-2f5d55aee155"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IWMProfileManager
	{
	}

	[ComImport, Guid("96406BE5-2B2B-11d3-B36B-00C04F6108FF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IWMWriterFileSink
	{
	}
}
