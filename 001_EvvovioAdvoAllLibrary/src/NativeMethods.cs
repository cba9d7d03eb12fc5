using Microsoft.VisualBasic.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Evvovio.AdvoAll.Library
{
    [StandardModule]
    public sealed class NativeMethods
    {
        [DllImport("kernel32", CharSet = CharSet.Unicode, EntryPoint = "GetPrivateProfileString")]
        internal static extern int GetPrivateProfileString(string section, string key, string def, char[] retVal, int size, string filePath);
    }
}
