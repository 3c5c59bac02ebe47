#region

using System;
using System.Text;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;

#endregion

namespace Selrefen.DirectShow
{
    public class Imports
    {
        public const int OATRUE = -1;
        public const int OAFALSE = 0;
        public const int S_FALSE = 1;
        public const int ROTFLAGS_REGISTRATIONKEEPSALIVE = 1;        

        [DllImport("olepro32.dll", CharSet = CharSet.Unicode, SetLastError = false, ExactSpelling = true)]
        public static extern int OleCreatePropertyFrame(
            IntPtr hwndOwner, // [IN] Parent window
            int x, // [IN] Horizontal position for dialog box
            int y, // [IN] Vertical position for dialog box
            [MarshalAs(UnmanagedType.LPWStr)]
        string lpszCaption, // [IN] Caption for dialog box
            int cObjects, // [IN] Number of object pointers in lplpUnk
            [MarshalAs(UnmanagedType.Interface)] [In]
        ref object ppUnk, // [IN] Array of object pointers
            int cPages, // [IN] Number of property pages with CLSIDs in pPageClsID
            IntPtr pPageClsID, // [IN] Array of CLSIDs for property pages
            int lcid, // [IN] Locale identifier for the dialog box
            int dwReserved, // [IN] Reserved
            IntPtr pvReserved
            ); // [IN] Reserved
        /// <summary>
        /// Converts an HRESULT to an error string.
        /// </summary>
        /// <param name="hr">The HRESULT to convert.</param>
        /// <param name="buf">The string buffer to inject the error string into.</param>
        /// <param name="max">The length of the string buffer.</param>
        [DllImport("quartz.dll", CharSet = CharSet.Auto)]
        public static extern int AMGetErrorText(int hr, System.Text.StringBuilder buf, int max);

        [DllImport("ole32.dll", ExactSpelling = true)]
        public static extern int GetRunningObjectTable(
           int r,
           out IRunningObjectTable pprot);

        [DllImport("ole32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern int CreateItemMoniker(
            [In] [MarshalAs(UnmanagedType.LPWStr)] string delim,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string item,
            [Out] out IMoniker ppmk
            );
    }
}
