/*
 * Holds the P/Invoke declaration of the kernel32 function GetVolumeInformation.
 */
namespace Evvovio.License
{
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Native methods of kernel32.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Returns false on failure and keeps the error for Marshal.GetLastWin32Error; callers pass
        /// StringBuilder buffers with their capacities given in characters.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetVolumeInformation(
            string rootPathName,
            StringBuilder volumeNameBuffer,
            int volumeNameSize,
            out uint volumeSerialNumber,
            out uint maximumComponentLength,
            out uint fileSystemFlags,
            StringBuilder fileSystemNameBuffer,
            int fileSystemNameSize);
    }
}
