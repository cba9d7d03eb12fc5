/*
 * COM-visible interface to read and set a taskbar grouping name.
 */
using System.Runtime.InteropServices;

namespace Evvovio.Legacy.Taskbar
{
    [ComVisible(true)]
    public interface ITaskbarGrouping
    {
        string GetGrouping();

        void SetGrouping(string name);
    }
}
