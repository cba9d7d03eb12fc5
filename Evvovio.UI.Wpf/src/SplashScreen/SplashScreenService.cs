/*
 * Shows a splash window on its own UI thread during startup and closes it when the registered
 * plugins say so. InitializeSplashScreen subscribes the plugins and starts the thread on its first
 * call only. Each plugin later raises NotifySplashScreen, either to close the splash at once or to
 * drop out, and the splash closes when the last plugin drops out. Closing signals an event the
 * splash thread waits on, unsubscribes every plugin and marks the service unavailable, so later
 * initialization calls return early. All state is static and shared across the process.
 */
using System.Windows.Threading;
using Evvovio.Core;
using Evvovio.Core.Logging;

namespace Evvovio.UI.Wpf.SplashScreen;

/// <summary>
/// A service managing the lifetime of the SplashScreen. The SplashScreen appears and closes with particular logic for keping it as short as possible.
/// </summary>
public static class SplashscreenService
{
    private static readonly Serilog.ILogger Log = Serilog.Log.Logger.ForCurrentClass();
    /// <summary>
    /// The set keeps a plugin from being subscribed twice when it is passed in again.
    /// </summary>
    private static HashSet<ISplashScreenPlugin> splashScreenPlugins = new();
    private static Thread? splashThread;
    private static SplashWindow? splashScreen;
    private static bool isSplashScreenAllowed = true;
    private static bool isServiceAvailable = true;
    /// <summary>
    /// An AutoResetEvent stays signalled until a waiter consumes it, so a close requested before
    /// the splash thread registers its wait still takes effect.
    /// </summary>
    private static AutoResetEvent cancelSplashScreen = new(false);
    private static string splashScreenText = "EVVOVIO";

    public static void InitializeSplashScreen(string text, IEnumerable<ISplashScreenPlugin> plugIns)
    {
        plugIns.ThrowIfNull(nameof(plugIns));

        if (!isServiceAvailable)
        {
            Log.Debug("Service unavailable.");

            return;
        }

        splashScreenText = text;

        Log.Debug("Registering plugins...");

        RegisterPlugInsForSplashScreen(plugIns);

        // Only the first call that reaches this point starts a thread; later calls made while the
        // service is still available only add plugins.
        if (isSplashScreenAllowed)
        {
            Log.Debug("Splashscreen startup...");

            splashThread = new Thread(() =>
            {
                splashScreen = new SplashWindow { Text = splashScreenText, ShowActivated = false };
                splashScreen.Show();

                // The dispatcher runs while the window is shown, so it is drawn; CloseSplashScreen
                // signals the event and the window is closed on this thread.
                ThreadPool.RegisterWaitForSingleObject(cancelSplashScreen, (_, _) => splashScreen.Dispatcher.InvokeAsync(splashScreen.Close), null, Timeout.Infinite, true);

                Dispatcher.Run();
            });

            // A background thread does not keep the process alive, and WPF windows require a
            // single-threaded apartment thread.
            splashThread.IsBackground = true;
            splashThread.SetApartmentState(ApartmentState.STA);
            splashThread.Start();

            Log.Debug("Splashscreen started!");
        }
        else
        {
            Log.Debug("Splashscreen was already executed and cannot be shown again.");
        }

        isSplashScreenAllowed = false;
    }

    private static void OnNotifySplashScreen(object? sender, SplashScreenEventArgs e)
    {
        // Notifications from senders that are not plugins are ignored.
        if (sender is ISplashScreenPlugin plugIn)
        {
            if (e.Close)
            {
                CloseSplashScreen();

                return;
            }

            // A plugin that reports readiness is unsubscribed and removed, and the splash closes
            // when none remain. With plugins A and B registered, A's notice leaves only B, and B's
            // notice then closes the splash.
            plugIn.NotifySplashScreen -= OnNotifySplashScreen;
            splashScreenPlugins.Remove(plugIn);
            Log.Debug($"{plugIn.GetType().Name} unsubscribed from splashscreen.");

            if (splashScreenPlugins.Count == 0)
            {
                CloseSplashScreen();
            }
        }
    }

    private static void CloseSplashScreen()
    {
        Log.Debug("Closing Splashscreen...");
        // Set releases the registered wait once, and its callback queues Close on the splash
        // thread's dispatcher. Closing happens only through plugin notifications.
        cancelSplashScreen.Set();
        isServiceAvailable = false;
        UnSubscribeAllPlugInsFromService();
        Log.Debug("Splashscreen closed.");
    }

    private static void UnSubscribeAllPlugInsFromService()
    {
        foreach (ISplashScreenPlugin splashScreenPlugin in splashScreenPlugins)
        {
            splashScreenPlugin.NotifySplashScreen -= OnNotifySplashScreen;
        }

        Log.Debug(" All plugins unsubscribed from splashscreen.");

        splashScreenPlugins.Clear();
    }

    private static void RegisterPlugInsForSplashScreen(IEnumerable<ISplashScreenPlugin> plugIns)
    {
        foreach (ISplashScreenPlugin plugIn in plugIns)
        {
            if (splashScreenPlugins.Add(plugIn))
            {
                plugIn.NotifySplashScreen += OnNotifySplashScreen;
                Log.Debug($"{plugIn.GetType().Name} subscribed for splashscreen.");
            }
        }
    }
}
