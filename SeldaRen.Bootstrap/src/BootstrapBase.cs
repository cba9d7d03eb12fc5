/*
 * Holds the startup steps shared by both launch modes: resolving the ini and server executable
 * paths, probing TCP ports, launching the server process and polling its health endpoint. Init
 * must run before RunAsync, because it builds the service provider and fills EvvovioIni and
 * ServerFQPN, which the subclasses pass to ConfigFactory and StartServer. Each subclass supplies
 * RunAsync and its own host name through GetUrlWithPort. A failed Init, or a health wait that gets
 * no answer, ends in a log entry and exit code -1.
 */
using Evvovio.Common;
using Evvovio.Legacy.Settings;
using Castle.Core.Internal;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace SeldaRen.Bootstrap;

internal abstract class BootstrapBase
{
    private static readonly ILogger Log = Serilog.Log.ForContext(typeof(BootstrapBase));
    /// <summary>
    /// Stays null until Init builds it; without it GetEvvovioIni's fallback yields an empty ini
    /// path.
    /// </summary>
    private IServiceProvider? serviceProvider;   

    internal abstract Task RunAsync();

    internal abstract string GetUrlWithPort(int port, bool useHttps);

    protected string EvvovioIni { get; private set; }
    protected string ServerFQPN { get; private set; }

    /// <summary>
    /// An empty health response, which WaitForServerAsync returns on timeout or error, counts as a
    /// failed start and sets exit code -1; any non-empty body counts as success.
    /// </summary>
    internal static void LogServerResultAndSetExitCode(string result, string url)
    {
        if (string.IsNullOrEmpty(result))
        {
            Log.Error($"Der Server konnte nicht erfolgreich gestartet werden! Url:{url}");
            Environment.ExitCode = -1;
        }
        else
        {
            Log.Information($"Der Server wurde erfolgreich gestartet. Url:{url}");
        }
    }

    /// <summary>
    /// Polls the health endpoint for at most 10 seconds and reports whether a server answered and
    /// whether it is this installation's instance. Example: no answer gives (false, false); an
    /// answer lacking IniPath or machineName, or with either differing from the given values
    /// ignoring case, gives (true, false); both matching gives (true, true).
    /// </summary>
    internal static async Task<(bool success, bool instance)> GetServerHealthLocalModeDataAsync(string serverUrl, string iniPath, string machineName)
    {
        var result = await WaitForServerAsync(serverUrl, 10).ConfigureAwait(false);
        if (string.IsNullOrEmpty(result))
            return (false, false);

        var iniString = ParseHealthCheckResult(result, "IniPath");
        var mNameString = ParseHealthCheckResult(result, "machineName");

        if (string.IsNullOrEmpty(iniString) || string.IsNullOrEmpty(mNameString))
            return (true, false);

        var iniCheck = iniString.Equals(iniPath, StringComparison.OrdinalIgnoreCase);
        var mNameCheck = mNameString.Equals(machineName, StringComparison.OrdinalIgnoreCase);

        return (true, iniCheck && mNameCheck);
    }

    /// <summary>
    /// Reads results.LocalMode.data.&lt;fieldName&gt; as a string from a health JSON body, e.g.
    /// fieldName IniPath on {"results":{"LocalMode":{"data":{"IniPath":"C:\\x.ini"}}}} gives
    /// C:\x.ini. Empty input and a missing path segment yield an empty string, as does unparsable
    /// JSON, which is also logged.
    /// </summary>
    internal static string ParseHealthCheckResult(string json, string fieldName)
    {
        if (string.IsNullOrEmpty(json))
            return string.Empty;

        try
        {
            var result = JObject.Parse(json)?["results"]?["LocalMode"]?["data"]?[fieldName]?.Value<string>();
            return result ?? string.Empty;
        }
        catch (Newtonsoft.Json.JsonReaderException e)
        {
            Log.Error(e, "Das Healthcheck-Result konnte nicht gelesen werden.");
            return string.Empty;
        }
    }

    /// <summary>
    /// Sends GET &lt;baseUrl&gt;/health once a second until a response arrives or timeOut seconds
    /// pass, and returns the response body. Any response ends the loop whatever its status code,
    /// because only request failures without a status code, such as a refused connection, are
    /// retried. On timeout or any other error it logs and returns an empty string, which callers
    /// treat as no server.
    /// </summary>
    internal static async Task<string> WaitForServerAsync(string baseUrl, int timeOut)
    {
        if (string.IsNullOrEmpty(baseUrl))
            return string.Empty;

        try
        {
            using var cts = new CancellationTokenSource();
            cts.CancelAfter(TimeSpan.FromSeconds(timeOut));
            var token = cts.Token;

            // UseDefaultCredentials sends the current Windows user's credentials if the server
            // asks for authentication.
            using var handler = new HttpClientHandler
            {
                UseDefaultCredentials = true,
                CheckCertificateRevocationList = true,
                AutomaticDecompression = DecompressionMethods.All,
            };

            using var httpClient = new HttpClient(handler);
            while (true)
            {
                token.ThrowIfCancellationRequested();
                try
                {
                    var response = await httpClient.GetAsync(new Uri(baseUrl + "/health"), token).ConfigureAwait(false);
                    return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
                catch (HttpRequestException x) when (!x.StatusCode.HasValue)
                {
                    await Task.Delay(1000, token).ConfigureAwait(false);
                }
            }
        }
        catch (TaskCanceledException)
        {
            Log.Information($"Es gab ein Timeout beim Warten auf den Server. Es läuft kein Server unter Url: '{baseUrl}'");
            return string.Empty;
        }
        catch (Exception e)
        {
            Log.Error(e, $"Fehler beim Warten auf den Server. Url: '{baseUrl}'");
            return string.Empty;
        }
    }

    /// <summary>
    /// Binding to port 0 lets the operating system pick an unused loopback port; the listener is
    /// stopped right away and only the number is returned.
    /// </summary>
    internal static int GetFreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Tests a port by briefly binding a listener to it on loopback; a SocketException, as when
    /// another process already listens there, means unavailable.
    /// </summary>
    internal static bool IsPortAvailable(int port)
    {
        try
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            listener.Stop();
            return true;
        }
        catch (SocketException)
        {
            Log.Information("Port {0} ist bereits in Verwendung.", port);
            return false;
        }
    }

    /// <summary>
    /// Services must be built before GetEvvovioIni, which falls back to the registry service.
    /// </summary>
    internal bool Init()
    {
        var services = new ServiceCollection();
        services.AddLegacyServices();
        serviceProvider = services.BuildServiceProvider();

        EvvovioIni = GetEvvovioIni();
        ServerFQPN = GetServerPath();

        // Both paths are checked only after being resolved, so a wrong -ini: or -server: argument
        // fails here, and Program then ends with exit code -1.
        if (!File.Exists(EvvovioIni))
        {
            Log.Error("Der Server kann nicht gestartet werden! Die angegebene Datei kann nicht gefunden werden. " + $"Ini: '{EvvovioIni}'");
            return false;
        }

        if (!File.Exists(ServerFQPN))
        {
            Log.Error("Der Server kann nicht gestartet werden! Die angegebene Datei kann nicht gefunden werden. " + $"SeldaRen.exe: '{ServerFQPN}'.");
            return false;
        }

        Log.Information($"Evvovio.ini: '{EvvovioIni}' - Pfad zum Server: '{ServerFQPN}'");
        return true;
    }

    /// <summary>
    /// Launches the server executable without a window and returns without waiting for it; callers
    /// then poll the health endpoint. With passParams, this process's own arguments minus the
    /// executable path come first. A -machinesettings: or -basesettings: argument is appended only
    /// when its path is non-empty and the file exists, so AdvoAll mode, passing an empty machine
    /// path, sends only -basesettings:.
    /// </summary>
    internal void StartServer(string machineServerConfig, string serverConfig, bool passParams)
    {
        if (!File.Exists(ServerFQPN))
            throw new FileNotFoundException(ServerFQPN);

        List<string> commandlineArgs = new();
        if (passParams)
        {
            var passCommandlineArgs = Environment.GetCommandLineArgs().Skip(1);
            commandlineArgs.AddRange(passCommandlineArgs);
        }

        var passParamsList = new List<(string, string)> {
            ("-machinesettings:", machineServerConfig),
            ("-basesettings:", serverConfig),            
        };

        commandlineArgs.AddRange(passParamsList.Where(x => !x.Item2.IsNullOrEmpty() && File.Exists(x.Item2))
                            .Select(y => y.Item1 + y.Item2));

        // Every argument is split at its first colon and the remainder is quoted, so paths with
        // spaces stay one argument. Example: -basesettings:C:\cfg\server.json becomes
        // -basesettings:"C:\cfg\server.json"; arguments without a colon, such as -advoall, pass
        // unchanged.
        commandlineArgs = commandlineArgs.Select(param =>
        {
            var values = param.Split(':', 2);
            if (values.Length > 1)
            {
                values[1] = "\"" + values[1] + "\"";
            }         
            return string.Join(':', values);
        }).ToList();

        var combinedParams = String.Join(" ", commandlineArgs);

        var exeProcess = new Process();
  

        exeProcess.StartInfo.FileName = ServerFQPN;
        exeProcess.StartInfo.Arguments = combinedParams;
        exeProcess.StartInfo.CreateNoWindow = true;

        using var process = exeProcess;
        {
            Log.Information("Exepfad: " + ServerFQPN);
            Log.Information("Startparameter: " + combinedParams);
            process.Start();
        }
    }

    /// <summary>
    /// Takes the text after the first argument starting with -server: (matched ignoring case, 8
    /// characters cut off), e.g. -server:D:\srv\SeldaRen.exe gives D:\srv\SeldaRen.exe; without one
    /// it falls back to Evvovio\Server\SeldaRen.exe under the Program Files folder.
    /// </summary>
    private static string GetServerPath()
    {
        foreach (string arg in Environment.GetCommandLineArgs())
        {
            if (arg.StartsWith("-server:", StringComparison.CurrentCultureIgnoreCase))
            {
                var serverPath = arg[8..];
                Log.Information("Der Serverpfad wurde via Commandline übergeben. '" + serverPath + "'");

                return serverPath;
            }
        }

        var result = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Evvovio\\Server\\SeldaRen.exe");
        Log.Information("Der Serverpfad wurde aus der Registry ermittelt. '" + result + "'");
        return result;
    }

    /// <summary>
    /// Takes the text after the first argument starting with -ini:, cutting the 5-character prefix;
    /// without one it asks the registry service from the provider built in Init.
    /// </summary>
    private string GetEvvovioIni()
    {
        foreach (var arg in Environment.GetCommandLineArgs())
        {
            if (arg.StartsWith("-ini:", StringComparison.CurrentCultureIgnoreCase))
            {
                var iniPath = arg[5..];
                Log.Information("Die Evvovio.ini wurde via Commandline übergeben. '" + iniPath + "'");

                return iniPath;
            }
        }

        var result = serviceProvider?.GetRequiredService<IEvvovioRegistry>().IniPath ?? string.Empty;
        Log.Information("Die Evvovio.ini wurde aus der Registry ermittelt. '" + result + "'");
        return result;
    }
}
