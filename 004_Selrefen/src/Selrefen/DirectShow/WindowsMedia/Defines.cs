using System;
using System.Runtime.InteropServices;

namespace Selrefen.DirectShow.WindowsMedia
{
    // CLASS: WMAsfWriter - WM ASF Writer filter class id
	public class WMAsfWriter : ComImportClass {
        public static IBaseFilter Create()
        {
            return CreateInstance(Clsid) as IBaseFilter;
        }
        static readonly Guid Clsid = new Guid("7c23220e-55bb-11d3-8b16-00c04fb6bd3d");
	}

    // CLASS: WMAsfReader - WM ASF Reader filter class id
	public class WMAsfReader : ComImportClass {

        public static IBaseFilter Create()
        {
            return CreateInstance(Clsid) as IBaseFilter;
        }
        static readonly Guid Clsid = new Guid("{187463A0-5BB7-11d3-ACBE-0080C75E246E}");
	}


    // CLASS: Smart Tee - Smart Tee Filter class id
	public class SmartTee : ComImportClass {
        public static IBaseFilter Create()
        {
            return CreateInstance(Clsid) as IBaseFilter;
        }
        static readonly Guid Clsid = new Guid("CC58E280-8AA1-11D1-B3F1-00AA003761C5");
    }

    // CLASS: MJPEGCompressor - MJPEG Compress Filter
	public class MjpegCompressor : ComImportClass {
        public static IBaseFilter Create()
        {
            return CreateInstance(Clsid) as IBaseFilter;
        }
        static readonly Guid Clsid = new Guid("B80AB0A0-7416-11d2-9EEB-006008039E37");
    }

} // namespace Selrefen.DirectShow.WindowsMedia
