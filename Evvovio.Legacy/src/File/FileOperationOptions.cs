/*
 * Bit flags, combined with OR, that fill the 16-bit Flags field of SHFILEOPSTRUCT read by
 * SHFileOperation.
 */
using System;

namespace Evvovio.Legacy.File
{
    /// <summary>
    /// The SHFileOperation flags (FOF_*).
    /// </summary>
    [Flags]
    public enum FileOperationOptions : ushort
    {
        MultiDestinationFiles = 0x0001,
        Silent = 0x0004,
        RenameOnCollision = 0x0008,
        NoConfirmation = 0x0010,
        AllowUndo = 0x0040,
        FilesOnly = 0x0080,
        SimpleProgress = 0x0100,
    }
}
