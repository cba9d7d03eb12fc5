using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using Evvovio.Core;
using Evvovio.Core.Localization;
using Evvovio.Core.Logging;
using Evvovio.UI.Wpf.Localization;
using Evvovio.UI.Wpf.Services;

using Serilog;

namespace Evvovio.UI.Wpf;

/// <summary>
/// Registering the handlers happens in the static constructor, so the first access to any member,
/// for example setting ShutdownCode, is what hooks the application events.
/// </summary>
public static class GlobalExceptionHandler
{
    private static readonly ILocalizationService Localizer = Localization.Localizer.Instance;
    private static          ILogger              log;

    static GlobalExceptionHandler()
    {
        log = Log.Logger.ForCurrentClass();

        // Application.Current must already exist when this class is first touched, otherwise
        // reading its Dispatcher throws.
        if (Application.Current.Dispatcher != null)
            Application.Current.Dispatcher.UnhandledException += (sender, e) =>
            {
                HandleException(e.Exception);
                // Marking the dispatcher exception handled keeps the application running unless
                // ShutdownCode is set.
                e.Handled = true;
            };

        TaskScheduler.UnobservedTaskException += (s, e) => { HandleException(e.Exception); };

        AppDomain.CurrentDomain.UnhandledException += (s, e) => { HandleException((Exception)e.ExceptionObject); };
    }

    /// <summary>
    ///     When set, the application is shut down with this code after an unhandled exception.
    ///     Null (the default) avoids the shutdown upon unhandled exceptions.
    /// </summary>
    public static int? ShutdownCode { get; set; } = null;

    public static bool IsLoggingEnabled
    {
        get { return loggingHandler != null; }
        set
        {
            if (value)
            {
                // The logger is fetched again because Log.Logger may have been configured after
                // the static constructor ran.
                log = Log.Logger.ForCurrentClass();

                loggingHandler = e => { log.Error(e, "Unbehandelter Fehler ist aufgetreten"); };
            }
            else
            {
                loggingHandler = null;
            }
        }
    }

    /// <summary>
    ///     Will use the standard <see cref="MessageBox" /> to display unhandled exception messages.
    /// </summary>
    public static void UseSimpleMessageBox()
    {
        uiHandler = e => { MessageBox.Show(e.Message, Localizer.Localize("Unbehandelter Fehler")); };
    }

    /// <summary>
    ///     Will use special messageBoxService defined in Evvovio.UI.Wpf to display exceptions.
    ///     See e.g <see cref="MessageBoxService" /> and <see cref="IMessageBoxService" />
    /// </summary>
    public static void UseMessageBoxService(IMessageBoxService messageBoxService)
    {
        ArgumentGuard.ThrowIfNull(messageBoxService, nameof(messageBoxService));

        uiHandler = e => messageBoxService.ShowExceptionMessageBox(e, "", Localizer.Localize("Unbehandelter Fehler"),
            MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
    }

    /// <summary>
    ///     Will not display any messages (e.g. useful for background processes).
    /// </summary>
    public static void DisableMessageBoxes()
    {
        uiHandler = null;
    }

    /// <summary>
    /// Logging comes before the UI so the error is recorded even when showing it fails or blocks.
    /// </summary>
    private static void HandleException(Exception exception)
    {
        loggingHandler?.Invoke(exception);

        try
        {
            uiHandler?.Invoke(exception);
        }
        catch (Exception uiException)
        {
            // A failure in the UI handler is only logged, so an error dialog that throws does not
            // escalate into a second unhandled exception.
            loggingHandler?.Invoke(uiException);
        }

        if (ShutdownCode != null)
        {
            log.Fatal("Application is shut down due to an unhandled exception.");

            // Shutdown is marshalled to the dispatcher because task and domain exceptions may
            // arrive on other threads; without an application the process is exited directly.
            if (Application.Current != null)
                Application.Current.Dispatcher.Invoke(() => { Application.Current?.Shutdown(ShutdownCode.Value); });
            else
                Environment.Exit(ShutdownCode.Value);
        }
    }

    #region private fields

    private static Action<Exception> uiHandler;
    private static Action<Exception> loggingHandler;

    #endregion
}
