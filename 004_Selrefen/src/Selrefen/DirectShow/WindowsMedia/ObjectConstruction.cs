/*
 * Declares the WMVCore.dll functions that create a Windows Media writer, a profile manager and a
 * writer file sink as COM interfaces. Each returns an HRESULT and hands back the new object
 * through its out parameter.
 */
using System.Runtime.InteropServices;
using Selrefen.DirectShow;
using Selrefen.Common;
using System.Windows.Forms;

namespace Selrefen.DirectShow.WindowsMedia
{
    // Helper class to create native Windows Media COM objects
    public class ObjectConstruction 
    {
        [DllImport("WMVCore.dll")]
        public static extern int WMCreateWriter(
            [In, MarshalAs(UnmanagedType.IUnknown)] object pUnkCert,
            out IWMWriter ppWriter);

        [DllImport("WMVCore.dll")]
        public static extern int WMCreateProfileManager(out IWMProfileManager ppProfileManager);

        [DllImport("WMVCore.dll")]
        public static extern int WMCreateWriterFileSink(out IWMWriterFileSink ppSink);
    }
}
