/*
 * Resolves the paths of all config files from the ini location and the server executable location,
 * and offers write operations that target the machine or Bestand files. Machine files sit in a
 * Config folder next to the ini and carry MachineName in their name, so each Windows session gets
 * its own pair. Bestand files are shared in that folder, and the Local server file lies beside the
 * executable. Ports are read once when the factory is built, so later writes do not change the
 * PortHttp values callers see.
 */
using Serilog;
using System.Diagnostics;

namespace SeldaRen.Bootstrap;

internal class ConfigFactory
{
    /// <summary>
    /// Machine name plus session ID, e.g. host PC01 in session 2 gives PC01#2, used in the file
    /// name PC01#2.server.json and compared with the machineName from the health check.
    /// </summary>
    public static string MachineName => $"{Environment.MachineName}#{Process.GetCurrentProcess().SessionId}";

    public IDictionary<ConfigType, ServerConfigFile> ServerConfigFiles { get; }
    public IDictionary<ConfigType, ClientConfigFile> ClientConfigFiles { get; }
    private static readonly ILogger Log = Serilog.Log.ForContext(typeof(ConfigFactory));

    public ConfigFactory(string evvovioIni, string serverFQPN)
    {
        var evvovioConfigFolder = Path.Combine(Path.GetDirectoryName(evvovioIni)!, "Config");
        var serverFolder = Path.GetDirectoryName(serverFQPN) ?? string.Empty;

        ServerConfigFiles = GetServerConfigFiles(evvovioConfigFolder, serverFolder);
        ClientConfigFiles = GetClientConfigFiles(evvovioConfigFolder);

        Log.Information("ConfigFactory Initialisiert.");
    }

    /// <summary>
    /// Writes the client file first, then the server file with the LocalMode section; an exception
    /// from the first write stops the second.
    /// </summary>
    public void WriteMachineSettings(string url)
    {
        ClientConfigFiles[ConfigType.Machine].WriteClientSettings(url);
        ServerConfigFiles[ConfigType.Machine].WriteServerSettings(url, true);
    }

    public void WriteServerSettings(string url)
    {
        ServerConfigFiles[ConfigType.Bestand].WriteServerSettings(url, false);
    }

    public void WriteClientSettings(string url)
    {
        ClientConfigFiles[ConfigType.Bestand].WriteClientSettings(url);
    }

    //initialisiert alle serverConfigFiles und löst alle Pfade auf
    private static IDictionary<ConfigType, ServerConfigFile> GetServerConfigFiles(string evvovioConfigFolder, string serverFolder)
    {
        return new Dictionary<ConfigType, ServerConfigFile>()
        {
            { ConfigType.Machine, new ServerConfigFile(Path.Combine(evvovioConfigFolder, MachineName + ".server.json"), ConfigType.Machine) },
            { ConfigType.Bestand, new ServerConfigFile(Path.Combine(evvovioConfigFolder, "server.json"), ConfigType.Bestand) },
            { ConfigType.Local, new ServerConfigFile(Path.Combine(serverFolder, "SeldaRen.Settings.json"), ConfigType.Local) }
        };
    }

    // initialisiert alle ClientConfigFiles und löst alle Pfade auf
    private static IDictionary<ConfigType, ClientConfigFile> GetClientConfigFiles(string evvovioConfigFolder)
    {
        return new Dictionary<ConfigType, ClientConfigFile>()
        {
            { ConfigType.Machine, new ClientConfigFile(Path.Combine(evvovioConfigFolder, MachineName + ".client.json"), ConfigType.Machine) },
            { ConfigType.Bestand, new ClientConfigFile(Path.Combine(evvovioConfigFolder, "client.json"), ConfigType.Bestand) },
        };
    }
}
