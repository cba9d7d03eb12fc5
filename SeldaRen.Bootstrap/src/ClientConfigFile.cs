/*
 * Writes the server URL into a client JSON settings file, either by replacing the whole file or by
 * changing only the address in an existing one. Write and parse errors are logged and rethrown to
 * the caller.
 */
using Serilog;
using Newtonsoft.Json.Linq;

namespace SeldaRen.Bootstrap;
internal class ClientConfigFile
{
    private static readonly ILogger Log = Serilog.Log.ForContext(typeof(ClientConfigFile));

    public ClientConfigFile(string filePath,  ConfigType configFileType)
    {
        FilePath = filePath;
        Type = configFileType;
    }

    public string FilePath { get; }
    public ConfigType Type { get; }

    public void WriteClientSettings(string url)
    {
        // The new content is built from ServerConnection.Address set to url and
        // Startup.ServerAvailableTimeoutInSeconds, the latter as the string 60, and it overwrites
        // anything previously in the file.
        var newJson = new JObject(
            new JObject(
                new JProperty("ServerConnection", new JObject(new JProperty("Address", url))),
                new JProperty("Startup", new JObject(new JProperty("ServerAvailableTimeoutInSeconds", "60"))))
            );

        try
        {
            File.WriteAllText(FilePath, newJson.ToString());
            Log.Information($"Es wurde die Datei '{FilePath}' mit der Url '{url}' neu erstellt.");
        }
        catch (Exception e)
        {
            Log.Error(e, $"Fehler beim Schreiben der Datei '{FilePath}' mit der Url '{url}'");
            throw;
        }
    }

    /// <summary>
    /// Keeps all other settings: only an existing ServerConnection.Address value is replaced, and
    /// when that path is missing the parsed content is written back without a change of values.
    /// </summary>
    public void SetUrlInClientSettings(string url)
    {
        try
        {
            var json = JObject.Parse(File.ReadAllText(FilePath)) ?? throw new ArgumentException("Die Datei " + FilePath + " konnte nicht als JSON eingelesen werden.");

            if(json["ServerConnection"]?["Address"] is JValue jvalue)
            {
                jvalue.Value = url;
            }
            File.WriteAllText(FilePath, json.ToString());
            Log.Information($"Es wurde in die Datei '{FilePath}' die Url '{url}' eingetragen.");
        }
        catch (Exception e)
        {
            Log.Error(e, $"Fehler beim Schreiben der Datei '{FilePath}' mit der Url '{url}'");
            throw;
        }
    }
}
