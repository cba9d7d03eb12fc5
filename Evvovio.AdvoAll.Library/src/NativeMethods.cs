using Microsoft.VisualBasic.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Evvovio.AdvoAll.Library
{
    [StandardModule]
    public sealed class NativeMethods
    {
        /// <summary>
        /// The kernel32 lookup is limited to System32. With the stand-ins there is no System32: the
        /// stand-in library lies next to the program.
        /// </summary>
#if !STANDINS
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
#endif
        [DllImport("kernel32", CharSet = CharSet.Unicode, EntryPoint = "GetPrivateProfileString")]
        internal static extern int GetPrivateProfileString(string section, string key, string def, char[] retVal, int size, string filePath);
    }
}
