/*
 * Structures and values taken and returned by the Api functions: painting, window messages and file and process calls.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace Win32
{
    #region Painting

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public RECT(int left, int top, int right, int bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        public RECT(Rectangle r) : this(r.Left, r.Top, r.Right, r.Bottom)
        {
        }

        public int Width
        {
            get { return right - left; }
        }

        public int Height
        {
            get { return bottom - top; }
        }

        public Size Size
        {
            get { return new Size(Width, Height); }
        }

        public static explicit operator Rectangle(RECT r)
        {
            return Rectangle.FromLTRB(r.left, r.top, r.right, r.bottom);
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PAINTSTRUCT
    {
        public IntPtr hdc;
        public bool fErase;
        public RECT rcPaint;
        public bool fRestore;
        public bool fIncUpdate;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] rgbReserved;
    }

    public enum BitBltOperation
    {
        SRCCOPY = 0x00CC0020
    }

    public enum StretchMode
    {
        COLORONCOLOR = 3
    }

    public enum StretchUsage
    {
        RGB_COLORS = 0
    }

    [Flags]
    public enum ScrollWindowFlags
    {
        ScrollChildren = 0x0001,
        Invalidate = 0x0002
    }

    #endregion Painting
    #region Window Messages

    public enum Message
    {
        WM_PAINT = 0x000F,
        WM_ERASEBKGND = 0x0014
    }

    public enum WindowsMessages
    {
        WM_WINDOWPOSCHANGING = 0x0046,
        WM_NCHITTEST = 0x0084
    }

    public enum HitTest
    {
        HTCLIENT = 1,
        HTCAPTION = 2,
        HTMAXBUTTON = 9,
        HTCLOSE = 20
    }

    [Flags]
    public enum WPF
    {
        SWP_NOMOVE = 0x0002,
        SWP_NOOWNERZORDER = 0x0200
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WindowPos
    {
        public IntPtr hwnd;
        public IntPtr hwndInsertAfter;
        public int x;
        public int y;
        public int cx;
        public int cy;
        public WPF flags;
    }

    #endregion Window Messages
    #region Files and Processes

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct WIN32_FIND_DATA
    {
        public int dwFileAttributes;
        public FILETIME ftCreationTime;
        public FILETIME ftLastAccessTime;
        public FILETIME ftLastWriteTime;
        public int nFileSizeHigh;
        public int nFileSizeLow;
        public int dwReserved0;
        public int dwReserved1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cFileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
        public string cAlternateFileName;
    }

    public enum WaitResult
    {
        Signaled = 0,
        Timeout = Consts.WAIT_TIMEOUT,
        Failed = Consts.WAIT_FAILED
    }

    #endregion Files and Processes
}
