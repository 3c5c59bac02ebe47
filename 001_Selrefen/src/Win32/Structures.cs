/*
 * Win32 constants and structures for interop: hot-key modifiers, private window message numbers
 * above WM_USER, image and stock icon IDs, device-change broadcast codes with the headers that
 * come with them, window class styles, DrawText options, error codes, GUI thread bits, handle
 * duplication and file mapping options, and FindFirstFileEx levels. Nothing here runs code. The
 * numbers must equal the platform's own, because they are passed to and read back from Windows
 * APIs. Sequential layout keeps struct fields in declaration order when marshaled.
 */
using System;
using System.Runtime.InteropServices;
using int32 = System.Int32;


namespace Win32
{
    #region Faam Classes

    /// <summary>
    /// Modifier bits combined with OR, unsigned like the native parameter; MOD_CONTROL | MOD_SHIFT
    /// is 0x0006.
    /// </summary>
    [Flags]
    public enum HotKeyModifiers : uint
    {
        MOD_ALT = 0x0001,
        MOD_CONTROL = 0x0002,
        MOD_SHIFT = 0x0004,
        MOD_WIN = 0x0008,
    }

    /// <summary>
    /// Private message numbers offset from WM_USER (0x400): EM_CLOSING is 0x400 + 255 = 0x4FF, and
    /// the rest run consecutively to EM_SECONDINSTANCE at 0x504.
    /// </summary>
    public enum CustomMessage
    {
        WM_USER = 0x400,
        EM_CLOSING = WM_USER + 255,
        EM_REGISTER = WM_USER + 256,
        EM_NOTIFY = WM_USER + 257,
        EM_NOTIFYSINK = WM_USER + 258,
        EM_NOTIFYINT = WM_USER + 259,
        EM_SECONDINSTANCE = WM_USER + 260,
    }

    public enum LoadImageType
    {
        IMAGE_BITMAP = 0,
        IMAGE_ICON = 1,
        IMAGE_CURSOR = 2,
        IMAGE_ENHMETAFILE = 3
    }

    /// <summary>
    /// Several names share a value, e.g. IDI_ERROR and IDI_HAND are both 32513, so turning a value
    /// back into a name cannot tell them apart.
    /// </summary>
    public enum LoadIconValues
    {
        IDI_APPLICATION = 32512,
        IDI_ASTERISK = 32516,
        IDI_ERROR = 32513,
        IDI_EXCLAMATION = 32515,
        IDI_HAND = 32513,
        IDI_INFORMATION = 32516,
        IDI_QUESTION = 32514,
        IDI_WARNING = 32515,
        IDI_WINLOGO = 32517
    }

    #endregion Faam Classes
    #region Drag Drop Helper Classes

    /// <summary>
    /// Codes carried in wParam of a device-change message; 0x8000 to 0x8004 equal
    /// DeviceConnectionState's values, e.g. 0x8000 is DBT_DEVICEARRIVAL and Connected.
    /// </summary>
    public enum DeviceBroadcastType
    {
        DBT_APPYBEGIN = 0x0000,
        DBT_APPYEND = 0x0001,
        DBT_DEVNODES_CHANGED = 0x0007,
        DBT_QUERYCHANGECONFIG = 0x0017,
        DBT_CONFIGCHANGED = 0x0018,
        DBT_CONFIGCHANGECANCELED = 0x0019,
        DBT_MONITORCHANGE = 0x001B,
        DBT_SHELLLOGGEDON = 0x0020,
        DBT_CONFIGMGAPI32 = 0x0022,
        DBT_VXDINITCOMPLETE = 0x0023,
        DBT_VOLLOCKQUERYLOCK = 0x8041,
        DBT_VOLLOCKLOCKTAKEN = 0x8042,
        DBT_VOLLOCKLOCKFAILED = 0x8043,
        DBT_VOLLOCKQUERYUNLOCK = 0x8044,
        DBT_VOLLOCKLOCKRELEASED = 0x8045,
        DBT_VOLLOCKUNLOCKFAILED = 0x8046,
        DBT_NO_DISK_SPACE = 0x0047,
        DBT_LOW_DISK_SPACE = 0x0048,
        DBT_DEVICEARRIVAL = 0x8000,
        DBT_DEVICEQUERYREMOVE = 0x8001,
        DBT_DEVICEQUERYREMOVEFAILED = 0x8002,
        DBT_DEVICEREMOVEPENDING = 0x8003,
        DBT_DEVICEREMOVECOMPLETE = 0x8004,
        DBT_DEVICETYPESPECIFIC = 0x8005,
        DBT_CUSTOMEVENT = 0x8006,
    }

    /// <summary>
    /// Read from dbch_devicetype to decide which larger structure follows the header.
    /// </summary>
    public enum DeviceBroadcastDeviceType
    {
        DBT_DEVTYP_OEM = 0x00000000,
        DBT_DEVTYP_VOLUME = 0x00000002,
        DBT_DEVTYP_PORT = 0x00000003,
        DBT_DEVTYP_DEVICEINTERFACE = 0x00000005,
        DBT_DEVTYP_HANDLE = 0x00000006,

    }

    /// <summary>
    /// Common leading header of device broadcast data, three 4-byte fields; dbch_size holds the
    /// whole structure's size, including data after the header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DeviceBroadcastHeader
    {
        public int dbch_size;
        public DeviceBroadcastDeviceType dbch_devicetype;
        public int dbch_reserved;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DEV_BROADCAST_DEVICEINTERFACE
    {
        public DeviceBroadcastHeader Header;
        public Guid dbcc_classguid;
        /// <summary>
        /// Holds only the first byte of a variable-length name; the remaining characters follow in
        /// memory, up to the total size in Header.dbch_size.
        /// </summary>
        public byte dbcc_name;
    }

    #endregion Drag Drop Helper Classes

    #region Gel Button Helper Classes

    /// <summary>
    /// Window class style bits OR-ed together; CS_HREDRAW | CS_VREDRAW is 0x0003.
    /// </summary>
    [Flags]
    public enum ClassStyle : uint
    {
        CS_VREDRAW	= 0x0001,
        CS_HREDRAW	= 0x0002,
        CS_DBLCLKS	= 0x0008,
        CS_OWNDC	= 0x0020,
        CS_CLASSDC	= 0x0040,
        CS_PARENTDC	= 0x0080,
        CS_NOCLOSE	= 0x0200,
        CS_SAVEBITS	= 0x0800,
        CS_BYTEALIGNCLIENT	= 0x1000,
        CS_BYTEALIGNWINDOW	= 0x2000,
        CS_GLOBALCLASS	= 0x4000,
        CS_IME	= 0x00010000,
        CS_DROPSHADOW = 0x00020000,
    }

    /// <summary>
    /// Numbered as the platform expects, Transparent 1 and Opaque 2, so default(BkMode) is 0 and
    /// matches neither.
    /// </summary>
    public enum BkMode
    {
        Transparent = 1,
        Opaque = 2
    }

    /// <summary>
    /// DT_LEFT and DT_TOP are 0, so they apply when no other alignment bit is set and cannot be
    /// tested with AND; DT_CENTER | DT_VCENTER | DT_SINGLELINE is 0x25.
    /// </summary>
    [Flags]
    public enum DrawTextFlags
    {
        DT_BOTTOM = 0x00000008,
        DT_CALCRECT = 0x00000400,
        DT_CENTER = 0x00000001,
        DT_EDITCONTROL = 0x00002000,
        DT_END_ELLIPSIS = 0x00008000,
        DT_EXPANDTABS = 0x00000040,
        DT_EXTERNALLEADING = 0x00000200,
        DT_HIDEPREFIX = 0x00100000,
        DT_INTERNAL = 0x00001000,
        DT_LEFT = 0x00000000,
        DT_MODIFYSTRING = 0x00010000,
        DT_NOCLIP = 0x00000100,
        DT_NOFULLWIDTHCHARBREAK = 0x00080000,
        DT_NOPREFIX = 0x00000800,
        DT_PATH_ELLIPSIS = 0x00004000,
        DT_PREFIXONLY = 0x00200000,
        DT_RIGHT = 0x00000002,
        DT_RTLREADING = 0x00020000,
        DT_SINGLELINE = 0x00000020,
        DT_TABSTOP = 0x00000080,
        DT_TOP = 0x00000000,
        DT_VCENTER = 0x00000004,
        DT_WORDBREAK = 0x00000010,
        DT_WORD_ELLIPSIS = 0x00040000,
    }

    #endregion Gel Button Helper Classes
    #region System Classes

    #region Errors
    public enum Errors
    {
        ERROR_SUCCESS = 0,
        ERROR_ACCESS_DENIED = 5,
        ERROR_BAD_DEV_TYPE = 66,
        ERROR_ALREADY_ASSIGNED = 85,
        ERROR_INVALID_PASSWORD = 86,
        /// <summary>
        /// Written in hex; 0x8CA is 2250, so the list is not in numeric order.
        /// </summary>
        ERROR_NOT_CONNECTED = 0x8CA,
        ERROR_BUSY = 170,
        ERROR_BAD_DEVICE = 1200,
        ERROR_CONNECTION_UNAVAIL = 1201,
        ERROR_DEVICE_ALREADY_REMEMBERED = 1202,
        ERROR_NO_NET_OR_BAD_PATH = 1203,
        ERROR_CANNOT_OPEN_PROFILE = 1205,
        ERROR_BAD_PROFILE = 1206,
        ERROR_MORE_DATA = 234,
        ERROR_EXTENDED_ERROR = 1208,
        ERROR_NO_NETWORK = 1222,
        ERROR_CANCELLED = 1223
    };

    #endregion Errors
    #region Guithreadflags

    /// <summary>
    /// Each flag is a distinct power of two from 0x01 to 0x20.
    /// </summary>
    [Flags]
    public enum GuiThreadFlags
    {
        GUI_CARETBLINKING = 0x00000001,
        GUI_INMOVESIZE = 0x00000002,
        GUI_INMENUMODE = 0x00000004,
        GUI_SYSTEMMENUMODE = 0x00000008,
        GUI_POPUPMENUMODE = 0x00000010,
        GUI_16BITTASK = 0x00000020
    }

    #endregion Guithreadflags
    #region Duplicate Handle Options

    /// <summary>
    /// Distinct bits, so both options OR to 3 through int casts even without a Flags attribute.
    /// </summary>
    public enum DuplicateHandleOptions
    {
        CloseSource = 0x00000001,
        SameAccess = 0x00000002
    }

    #endregion Duplicate Handle Options
    #region File Map Access

    public enum FileMapAccess
    {
        Write = 0x0002,
        Read = 0x0004,
        /// <summary>
        /// Shares Write's 0x0002, so a stored 2 reads back under either name.
        /// </summary>
        ReadWrite = 0x0002,
        CopyOnWrite = 0x0001
    }

    /// <summary>
    /// Protection and section attribute bits combine; ReadOnly | SecurityCommit is 0x08000002.
    /// </summary>
    [Flags]
    public enum FileMapProtect
    {
        ReadOnly = 0x02,
        ReadWrite = 0x04,
        WriteCopy = 0x08,
        SecurityImage = 0x01000000,
        SecurityReserve = 0x04000000,
        SecurityCommit = 0x08000000,
        SecurityNoCache = 0x10000000
    }

    #endregion File Map Access
    #region Kernel Namespace

    public enum KernelNamespace
    {
        Default,
        Global,
        Session
    }
    #endregion Kernel Namespace
    #region Findex

    /// <summary>
    /// Numbered from 0; FindExInfoMaxInfoLevel, at 1, marks the end of the valid range.
    /// </summary>
    public enum FINDEX_INFO_LEVELS
    {
        FindExInfoStandard,
        FindExInfoMaxInfoLevel
    }

    /// <summary>
    /// Search filters 0 to 2, with FindExSearchMaxSearchOp at 3 as their count.
    /// </summary>
    public enum FINDEX_SEARCH_OPS
    {
        FindExSearchNameMatch,
        FindExSearchLimitToDirectories,
        FindExSearchLimitToDevices,
        FindExSearchMaxSearchOp
    }

    #endregion Findex
    #endregion System Classes
}
