namespace Evvovio.UI.Wpf.Services;

/// <summary>
/// Brings the window that was active at creation back to the front when disposed.
/// </summary>
public interface IActiveWindowMemento : IDisposable
{
}
