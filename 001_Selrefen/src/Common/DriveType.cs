/*
 * Kinds of drive, numbered 0 to 6; Fixed aliases LocalDisk.
 */
using Win32;

namespace Selrefen.Common
{
    public enum DriveType
    {
        Unknown,
        NoRoot,
        Removable,
        LocalDisk,
        Network,
        CD,
        RamDrive,
        Fixed = LocalDisk
    }
}
