/*
 * Native sentinel values for handle results and wait calls, kept as signed integers.
 */
using System;

namespace Win32 
{
    public class Consts
    {
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        public const int WAIT_FAILED = -1;
        public const int INFINITE = -1;
        public const int WAIT_TIMEOUT = 0x00000102;
        public const int SYNCHRONIZE = 0x00100000;
        public const int PROCESS_TERMINATE = 0x0001;
    }
}
