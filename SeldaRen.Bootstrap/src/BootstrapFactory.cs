/*
 * Chooses the launch mode from the command line: any argument equal to -advoall, ignoring case,
 * selects BootstrapAdvoAll, and otherwise BootstrapSelfHostedLocal is used.
 */
using Serilog;

namespace SeldaRen.Bootstrap;

internal class BootstrapFactory
{
    private static readonly ILogger Log = Serilog.Log.ForContext(typeof(BootstrapFactory));
    public static BootstrapBase CreateBootstrap()
    {
        if (IsAdvoallMode())
        {
            Log.Information("Der Advoall-Modus ist aktiv!");
            return new BootstrapAdvoAll();
        }

        return new BootstrapSelfHostedLocal();
    }

    private static bool IsAdvoallMode()
    {
        return Environment.GetCommandLineArgs().Any(x => x.Equals("-advoall", StringComparison.CurrentCultureIgnoreCase));
    }
}
