/*
 * Starts or reuses a per-session server on localhost and records its URL in the machine-specific
 * client and server config files. If the machine server config names a port, the health endpoint
 * there is probed. A server reporting this ini and session is kept; otherwise a new one is started
 * on that port, or on a free one if the port is busy or another server answered there. Without
 * such a port, it takes the port from server.json, then from SeldaRen.Settings.json. Every start
 * waits up to 30 seconds for health.
 */
using Serilog;

namespace SeldaRen.Bootstrap;

internal class BootstrapSelfHostedLocal : BootstrapBase
{
    private static readonly ILogger Log = Serilog.Log.ForContext(typeof(BootstrapSelfHostedLocal));

    internal override async Task RunAsync()
    {
        var configFactory = new ConfigFactory(EvvovioIni, ServerFQPN);
        var configs = configFactory.ServerConfigFiles;

        var machinePort = configs[ConfigType.Machine].PortHttp;
        string url;

        if ( machinePort > 0)
        {
            url = GetUrlWithPort(machinePort);
            // isMatch needs a reachable server whose reported IniPath and machineName equal this
            // ini path and ConfigFactory.MachineName.
            var (success, isMatch) = await GetServerHealthLocalModeDataAsync(url, EvvovioIni, ConfigFactory.MachineName).ConfigureAwait(false);
            if (isMatch)
            {
                url = GetUrlWithPort(machinePort);
                Log.Information("Der Server läuft bereits. Url:" + url);
                configFactory.WriteMachineSettings(url);
            }
            else
            {                             
                // success here means a server that is not this session's answered on the port, so
                // a free port is taken instead of sharing it.
                if (success || !IsPortAvailable(machinePort))
                    machinePort = GetFreePort();

                url = GetUrlWithPort(machinePort);
                configFactory.WriteMachineSettings(url);
                Log.Information("Der Server wird gestartet. Url:" + url);
                // This process's own arguments are not forwarded; the server gets only those of
                // the machine and Bestand settings files that exist.
                StartServer(configs[ConfigType.Machine].FilePath, configs[ConfigType.Bestand].FilePath, false);

                var result = await WaitForServerAsync(url, 30).ConfigureAwait(false);
                LogServerResultAndSetExitCode(result, url);
            }
        }
        else
        {
            var bestandPort = configs[ConfigType.Bestand].PortHttp;
            // A Bestand port below one, -1 when unset, falls back to the port in
            // SeldaRen.Settings.json next to the server executable.
            bestandPort = bestandPort < 1 ? configs[ConfigType.Local].PortHttp : bestandPort;

            // Ports below one and occupied ports are replaced by a free one; the chosen URL is
            // always written into the machine configs.
            if (bestandPort < 1 || !IsPortAvailable(bestandPort))
                bestandPort = GetFreePort();

            url = GetUrlWithPort(bestandPort);
            configFactory.WriteMachineSettings(url);
            Log.Information("Der Server wird gestartet. Url:" + url);
            StartServer(configs[ConfigType.Machine].FilePath, configs[ConfigType.Bestand].FilePath, false);

            var result = await WaitForServerAsync(url, 30).ConfigureAwait(false);
            LogServerResultAndSetExitCode(result, url);
        }  
    }
    internal override string GetUrlWithPort(int port, bool useHttps)
    {
        var protocol = "http";
        if (useHttps)
            protocol = "https";

        return $"{protocol}://localhost:{port}";
    }

    private string GetUrlWithPort(int port)
    {
        return GetUrlWithPort(port, false);
    }
}
