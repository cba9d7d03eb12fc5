/*
 * Entry point: sets up file logging, shows a splash screen, picks the launch mode and validates
 * its paths with Init before running it. A failed Init ends the process with exit code -1, while
 * failures inside RunAsync set the exit code themselves.
 */
using Evvovio.Core.Localization;
using Evvovio.UI.Wpf.SplashScreen;
using Serilog;
using System.Globalization;

namespace SeldaRen.Bootstrap;
public static class Program
{
    /// <summary>
    /// Declared before Log so it is initialized first, since InitLogging, called from Log's
    /// initializer, reads it.
    /// </summary>
    private static readonly string SerilogPath = $"%ALLUSERSPROFILE%\\Evvovio\\Log\\{AppDomain.CurrentDomain.FriendlyName}.log";
    /// <summary>
    /// Runs when Program's static fields are initialized, before Main, so the global Serilog logger
    /// is configured before other classes create their context loggers from it.
    /// </summary>
    private static readonly ILogger Log = InitLogging().ForContext(typeof(Program));
    private static readonly ILocalizationService Localizer = Bootstrap.Localizer.Instance;

    [STAThread]
    public static async Task Main()
    {
        Log.Information($"{AppDomain.CurrentDomain.FriendlyName} {System.Reflection.Assembly.GetExecutingAssembly().GetName().Version} started with Framework-Version: {Environment.Version}");

        var localizedWindowTitle = Localizer.Localize("EVVOVIO SERVER");
        SplashscreenService.InitializeSplashScreen(localizedWindowTitle, Enumerable.Empty<ISplashScreenPlugin>());

        var bootstrapper = BootstrapFactory.CreateBootstrap();
        if (!bootstrapper.Init())
        {
            Environment.ExitCode = -1;
            Log.Information(AppDomain.CurrentDomain.FriendlyName + " Beendet mit Abbruch.");
            return;
        }

        await bootstrapper.RunAsync().ConfigureAwait(false);
        
        Log.Information(AppDomain.CurrentDomain.FriendlyName + " Beendet.");
    }

    internal static ILogger InitLogging()
    {
        // Events below Information are dropped despite the Verbose sink level; a new file starts
        // each day, a file is limited to 1073741824 bytes (1 GiB) and the newest 31 files are
        // kept.
        Serilog.Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            .Enrich.FromLogContext()
            .WriteTo.File(
                Environment.ExpandEnvironmentVariables(SerilogPath),
                Serilog.Events.LogEventLevel.Verbose,
                outputTemplate: "{Timestamp:o} [{Level:u3}] ({SourceContext}) {Message:lj}{NewLine}{Exception}",
                formatProvider: CultureInfo.InvariantCulture,
                fileSizeLimitBytes: 1073741824,
                rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: 31
            ).CreateLogger();

        return Serilog.Log.Logger;
    }
}
