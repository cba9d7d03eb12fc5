/*
 * Represents one server JSON settings file: on construction it reads the HTTP and HTTPS ports from
 * the Kestrel endpoint URLs, and on request it overwrites the file with a single HTTP endpoint. A
 * port of -1 means the file, a matching URL or a readable value was missing.
 */
using Serilog;
using Newtonsoft.Json.Linq;

namespace SeldaRen.Bootstrap;

internal class ServerConfigFile
{
    public ServerConfigFile(string filePath, ConfigType configFileType)
    {        
        FilePath = filePath;
        Type = configFileType;

        PortHttp = ReadServerPortFromServerJson(filePath, HttpProtocol.Http);
        PortHttps = ReadServerPortFromServerJson(filePath, HttpProtocol.Https);
    }

    public int PortHttp { get; }
    public int PortHttps { get; }

    public string FilePath { get; }
    public ConfigType Type { get; }

    /// <summary>
    /// Produces Connection.EnforceHTTPS false and Kestrel.Endpoints.Http.Url set to url, plus
    /// LocalMode.IsLocalMode true when addLocalMode is set; the file is replaced, and errors are
    /// logged and rethrown.
    /// </summary>
    public void WriteServerSettings(string url, bool addLocalMode)
    {
        var connOnly = new JProperty("Connection", new JObject(new JProperty("EnforceHTTPS", false)));
        var localMode = new JProperty("LocalMode", new JObject(new JProperty("IsLocalMode", true)));
        var kestrel = new JProperty("Kestrel", new JObject(
            new JProperty("Endpoints", new JObject(new JProperty("Http", new JObject(new JProperty("Url", url)))))
            )
        );

        var jObj = addLocalMode ?
            new JObject(connOnly, kestrel, localMode) :
            new JObject(connOnly, kestrel);

        try
        {
            File.WriteAllText(FilePath, jObj.ToString());
            Log.Information($"Es wurde die Datei '{FilePath}' mit der Url '{url}' neu erstellt.");
        }
        catch (Exception e)
        {
            Log.Error(e, $"Fehler beim Schreiben der Datei '{FilePath}' mit der Url '{url}'");
            throw;
        }
    }

    private static readonly ILogger Log = Serilog.Log.ForContext(typeof(ServerConfigFile));

    private static int ReadServerPortFromServerJson(string jsonFile, HttpProtocol protocol)
    {
        if (!File.Exists(jsonFile))
            return -1;

        var url = string.Empty;
        try
        {
            var endpoints = JObject.Parse(File.ReadAllText(jsonFile))["Kestrel"]?["Endpoints"]?.Children();
            url = endpoints?
                .AsJEnumerable()
                .SelectMany(ep => ep.Children().Select(x => x["Url"]?.Value<string>()))
                .FirstOrDefault(x => x != null && new Uri(x).Scheme.Equals(protocol.ToString(), StringComparison.InvariantCultureIgnoreCase));

            if (string.IsNullOrEmpty(url))
                return -1;

            return new Uri(url).Port;         
        }
        catch (Newtonsoft.Json.JsonReaderException e)
        {
            Log.Error(e, "Die URL konnte nicht aus der " + jsonFile + " gelesen werden.");
            return -1;
        }
        catch (UriFormatException e)
        {
            Log.Error(e, $"Die URL ist in einem ungültigen Format. url: '{url}'");
            return -1;
        }        
    }

    /// <summary>
    /// Member names are compared with Uri.Scheme, so they must spell the schemes.
    /// </summary>
    private enum HttpProtocol
    {
        Http,
        Https,
    }
}

/// <summary>
/// Machine selects the per-session file pair, Bestand the shared server.json and client.json, Local
/// the server settings beside the executable; client files exist only for Machine and Bestand.
/// </summary>
public enum ConfigType
{
    Machine,
    Bestand,
    Local,
}
