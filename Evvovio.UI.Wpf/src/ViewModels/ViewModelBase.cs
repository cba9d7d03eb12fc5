/*
 * Base for view models. It resolves the view, message box and command builder services from the
 * given provider, and throws if any of them is not registered. It routes errors from built
 * commands to ShowException, which logs them and shows them in a message box.
 */
using System.Windows;

using Evvovio.Core;
using Evvovio.Core.Localization;
using Evvovio.Core.Logging;
using Evvovio.UI.Wpf.Commands.Builder;
using Evvovio.UI.Wpf.Localization;
using Evvovio.UI.Wpf.Services;

using Microsoft.Extensions.DependencyInjection;

using Serilog;

namespace Evvovio.UI.Wpf.ViewModels;

public abstract class ViewModelBase : NotifyPropertyChangedBase
{
    private static readonly ILocalizationService Localizer = Localization.Localizer.Instance;
    private static readonly ILogger              Log       = Serilog.Log.Logger.ForCurrentClass();

    protected ViewModelBase(IServiceProvider serviceProvider)
    {
        // Checked first because the GetRequiredService calls below need the provider.
        ArgumentGuard.ThrowIfNull(serviceProvider);

        ServiceProvider = serviceProvider;
        ViewService = ServiceProvider.GetRequiredService<IViewService>();
        MessageBoxService = ServiceProvider.GetRequiredService<IMessageBoxService>();
        RelayCommandBuilder = ServiceProvider.GetRequiredService<ICommandBuilder>();

        // Commands from this builder hand their exceptions to ShowException, which derived classes
        // can override to change the handling.
        RelayCommandBuilder.ErrorHandler = ShowException;
    }

    public IServiceProvider ServiceProvider { get; }

    public ICommandBuilder RelayCommandBuilder { get; }

    protected IViewService ViewService { get; }

    protected IMessageBoxService MessageBoxService { get; }

    protected virtual void ShowException(Exception ex)
    {
        Log.Error(ex, Localizer.Localize("Error occurred during execution of command."));

        MessageBoxService.ShowExceptionMessageBox(ex, "", "", MessageBoxButton.OK, MessageBoxImage.Error,
            MessageBoxResult.OK);
    }
}
