/*
 * Lets a view model ask its window to close and receive the window's closing and closed
 * notifications. RequestClosingOfViews returns false only when a handler cancels, so with no
 * window subscribed it returns true.
 */
using System.ComponentModel;

namespace Evvovio.UI.Wpf.ViewModels;

public abstract class WindowViewModelBase : ViewModelBase
{
    protected WindowViewModelBase(IServiceProvider serviceProvider)
        : base(serviceProvider)
    {
    }

    public event EventHandler<CancelEventArgs> RequestClosingOfView;

    public virtual bool RequestClosingOfViews()
    {
        var args = new CancelEventArgs();

        RequestClosingOfView?.Invoke(this, args);

        return !args.Cancel;
    }

    public virtual void OnViewClosing(CancelEventArgs args)
    {
    }

    public virtual void OnViewClosed()
    {
    }
}
