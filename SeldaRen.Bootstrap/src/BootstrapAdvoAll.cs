/*
 * Starts the server in the mode selected by -advoall, using the shared server.json and client.json
 * in the config folder and a URL built from the machine name. When server.json is missing, it
 * picks a port, writes server.json and writes or updates client.json. Otherwise it reuses the
 * configured HTTP port, falling back to the HTTPS one. It then stops with exit code -1 if the port
 * is taken, or starts the server and waits up to 30 seconds for its health endpoint.
 */
using Serilog;

namespace SeldaRen.Bootstrap;

internal class BootstrapAdvoAll : BootstrapBase
{
    private static readonly ILogger Log = Serilog.Log.ForContext(typeof(BootstrapAdvoAll));

    internal override async Task RunAsync()
    {
        var configFactory = new ConfigFactory(EvvovioIni, ServerFQPN);
        var serverConfigFile = configFactory.ServerConfigFiles[ConfigType.Bestand];

        string url;
        var port = 0;

        if (!File.Exists(serverConfigFile.FilePath))
        {
            // 44318 is used only when server.json does not exist yet; a free port chosen by the
            // operating system replaces it when it is taken.
            port = 44318;

            if (!IsPortAvailable(port))
                port = GetFreePort();

            url = GetUrlWithPort(port, false);
            configFactory.WriteServerSettings(url);

            // An existing client.json keeps its other settings and only gets the new address; a
            // missing one is created.
            var clientConfigFile = configFactory.ClientConfigFiles[ConfigType.Bestand];
            if (File.Exists(clientConfigFile.FilePath))
                clientConfigFile.SetUrlInClientSettings(url);
            else
                clientConfigFile.WriteClientSettings(url);
        }
        else
        {
            port = serverConfigFile.PortHttp;
            url = GetUrlWithPort(port, false);

            // PortHttp is -1 when server.json has no HTTP endpoint URL, so the HTTPS endpoint is
            // tried instead.
            if (port < 0)
            {
                port = serverConfigFile.PortHttps;
                url = GetUrlWithPort(port, true);
            }
        }

        if (!IsPortAvailable(port))
        {
            Log.Error($"Der Port '{port}' ist bereits belegt. Der SeldaRen kann nicht gestartet werden!");
            Environment.ExitCode = -1;
            return;
        }

        Log.Information($"Der SeldaRen wird gestartet. Url: '{url}'");
        // No machine settings file is passed, and this process's own arguments are forwarded.
        StartServer(string.Empty, serverConfigFile.FilePath, true);

        var result = await WaitForServerAsync(url, 30).ConfigureAwait(false);
        LogServerResultAndSetExitCode(result, url);
    }

    internal override string GetUrlWithPort(int port, bool useHttps)
    {
        var protocol = "http";
        if (useHttps)
            protocol = "https";

        // Uses the machine name rather than localhost, so the URL written into the shared files
        // names this computer.
        return $"{protocol}://{Environment.MachineName}:{port}";
    }
}
