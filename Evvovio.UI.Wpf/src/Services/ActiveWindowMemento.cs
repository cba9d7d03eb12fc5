/*
 * Remembers which application window was active when this object was created and brings that
 * window back to the front on Dispose. A second Dispose does nothing because the reference is
 * cleared.
 */
using System.Windows;

namespace Evvovio.UI.Wpf.Services;

internal sealed class ActiveWindowMemento : IActiveWindowMemento, IDisposable
{
    private Window? window;

    public ActiveWindowMemento()
        => window = Application.Current.Windows.OfType<Window>()
            .FirstOrDefault(x => x.IsActive);

    public void Dispose()
    {
        if (window == null)
        {
            return;
        }
        window.Activate();
        window.Topmost = true;
        window.Topmost = false;
        window = null;
    }
}
