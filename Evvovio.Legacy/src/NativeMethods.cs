/*
 * Holds the kernel32 and shell32 signatures, constants and structs behind ini reading, file
 * handles, shell file operations and the process taskbar identity.
 */
using System;
using System.Runtime.InteropServices;
using Evvovio.Legacy.File;

namespace Evvovio.Legacy
{
    /// <summary>
    /// The Windows API calls of the legacy library (kernel32, shell32).
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Arguments for the desiredAccess and creationDisposition of CreateFileW, plus the error
        /// code from Marshal.GetLastWin32Error when another process holds the file open.
        /// </summary>
        internal const uint GENERIC_WRITE = 0x40000000;
        internal const int OPEN_EXISTING = 3;
        internal const int ERROR_SHARING_VIOLATION = 32;

        /// <summary>
        /// Separator of a file list; SHFileOperation reads its lists null-separated.
        /// </summary>
        internal const char FILE_CHAR_SEP = '\0';

        [Flags]
        internal enum FILE_ATTRIBUTE
        {
            Normal = 0x00000080,
            OpenReparsePoint = 0x00200000,
            PosixSemantics = 0x01000000,
            DeleteOnClose = 0x04000000,
        }

        internal enum FileOpFunction : uint
        {
            Move = 1,
            Copy = 2,
            Delete = 3,
            Rename = 4,
        }

        /// <summary>
        /// The sequential Unicode layout mirrors SHFILEOPSTRUCTW. From and To are
        /// FILE_CHAR_SEP-separated lists that must end in an extra null, since SHFileOperation
        /// reads up to a double null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct SHFILEOPSTRUCT
        {
            public IntPtr Hwnd;
            public FileOpFunction Func;
            public string From;
            public string To;
            public FileOperationOptions Flags;
            /// <summary>
            /// Marshalled as a 4-byte Win32 BOOL and set on return when the user cancelled.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool AnyOperationsAborted;
            public IntPtr NameMappings;
            public string ProgressTitle;
        }

        /// <summary>
        /// Copies the value into retVal, falls back to def for a missing key, and returns the
        /// number of characters copied without the terminating null.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode, EntryPoint = "GetPrivateProfileString")]
        internal static extern int GetPrivateProfileString(string section, string key, string def, char[] retVal, int size, string filePath);

        /// <summary>
        /// Returns INVALID_HANDLE_VALUE (-1) on failure; a valid handle must be released with
        /// CloseHandle.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr CreateFileW(string fileName, uint desiredAccess, int shareMode, IntPtr securityAttributes, int creationDisposition, int flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CloseHandle(IntPtr handle);

        [DllImport("shell32", CharSet = CharSet.Unicode)]
        internal static extern int SHFileOperation(ref SHFILEOPSTRUCT fileOp);

        /// <summary>
        /// Both this and the setter return an HRESULT, which is zero on success.
        /// </summary>
        [DllImport("shell32", CharSet = CharSet.Unicode)]
        internal static extern int GetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] out string appId);

        [DllImport("shell32", CharSet = CharSet.Unicode)]
        internal static extern int SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string appId);
    }
}
