using System.Diagnostics;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Data.Sqlite;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace SeldaRen.Tests;

/// <summary>
/// The built server, started as local/start.sh starts it: on a free port of 127.0.0.1, with
/// temporary copies of the local settings and its own database folder (SQL Server stand-in).
/// </summary>
public class ServerProcess : IAsyncLifetime
{
    public const string ClientId = "SeldaRen.Client";
    public const string ClientSecret = "local-client-secret";

    private readonly Process process = new();

    public string Folder { get; } = Directory.CreateTempSubdirectory("seldaren-").FullName;

    public HttpClient Client { get; private set; }

    /// <summary>
    /// Gets the minimum server version of the settings; above the server's version it starts in
    /// maintenance mode.
    /// </summary>
    protected virtual string MinServerVersion => "0.0";

    /// <summary>
    /// Gets whether the settings switch security (rights) on.
    /// </summary>
    protected virtual bool IsSecurityEnabled => false;

    /// <summary>
    /// Gets whether the settings load the CRUD plug-in (their "PlugIns" section).
    /// </summary>
    protected virtual bool IsCrudPlugInLoaded => true;

    /// <summary>
    /// Gets environment variables the server process is started with beside its own.
    /// </summary>
    protected virtual IEnumerable<(string Name, string Value)> ServerEnvironment => [];

    public async Task InitializeAsync()
    {
        var local = Metadata("LocalSettings");
        foreach (var file in new[] { "SeldaRen.settings.json", "Evvovio.ini", "Features.xml", "Config/FFDefault.cfg" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Folder, file))!);
            File.Copy(Path.Combine(local, file), Path.Combine(Folder, file));
        }

        if (!IsCrudPlugInLoaded)
        {
            var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(Folder, "SeldaRen.settings.json")))!.AsObject();
            settings.Remove("PlugIns");
            File.WriteAllText(Path.Combine(Folder, "SeldaRen.settings.json"), settings.ToJsonString());
        }

        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        File.WriteAllText(Path.Combine(Folder, "SeldaRen.machine.settings.json"), $$"""
            {
              "Kestrel": { "Endpoints": { "Http": { "Url": "{{url}}" } } },
              "LocalMode": { "IsLocalMode": true },
              "EvvovioData": { "Ini": "{{Folder}}/Evvovio.ini", "FeaturesPath": "{{Folder}}/Features.xml" },
              "Maintenance": { "MinServerVersion": "{{MinServerVersion}}" },
              "DataDispatcher": { "ForwardDatabaseEntries": true, "DatabasePollingIntervalInSeconds": 1 },
              "Security": { "IsSecurityEnabled": {{IsSecurityEnabled.ToString().ToLowerInvariant()}} }
            }
            """);

        process.StartInfo = new ProcessStartInfo("dotnet")
        {
            ArgumentList = { Metadata("Server"), $"-settings:{Folder}/SeldaRen.settings.json", $"-machinesettings:{Folder}/SeldaRen.machine.settings.json" },
            WorkingDirectory = Folder,
            // Its own temp folder, so that servers of test projects running side by side do not write
            // one generated-assembly cache file at the same time.
            Environment = { ["SQLSERVER_STANDIN_FOLDER"] = Path.Combine(Folder, "databases"), ["TMPDIR"] = Folder },
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        foreach (var (name, value) in ServerEnvironment)
        {
            process.StartInfo.Environment[name] = value;
        }

        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        Client = new HttpClient { BaseAddress = new Uri(url) };
        var deadline = DateTime.UtcNow.AddMinutes(5);
        while (true)
        {
            try
            {
                (await Client.GetAsync("/health")).Dispose();
                break;
            }
            catch (HttpRequestException) when (DateTime.UtcNow < deadline && !process.HasExited)
            {
                await Task.Delay(500);
            }
            catch (HttpRequestException e)
            {
                throw new InvalidOperationException($"The server did not start; see its log in {Folder}/logs.", e);
            }
        }

        if (MinServerVersion != "0.0")
        {
            return;
        }

        // The first use of the Tabellen database creates its tables; then the clerks are added.
        (await Send(HttpMethod.Get, "/login/userlist")).Dispose();
        using var connection = new SqliteConnection($"Data Source={Path.Combine(Folder, "databases", "EvvovioTabellen.db")}");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = "INSERT INTO Sachbearbeiter (SB, Name, TNr, Kennwort) VALUES ('AB', 'Anna Beispiel', '1', NULL), ('WU', 'Windows User', '2', 'UID:DOMAIN\\wu')";
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Sends a request with the client's credentials (Basic header) and the given form fields.
    /// </summary>
    public Task<HttpResponseMessage> Send(HttpMethod method, string path, params (string, string)[] form)
    {
        var request = new HttpRequestMessage(method, path);
        request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
            Convert.ToBase64String(Encoding.UTF8.GetBytes($"{ClientId}:{ClientSecret}")));
        if (form.Length > 0)
        {
            request.Content = new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)));
        }

        return Client.SendAsync(request);
    }

    /// <summary>
    /// A client as the libraries use it: the server's address and the user's access token.
    /// </summary>
    public async Task<HttpClient> UserClient(string user)
    {
        using var response = await Send(HttpMethod.Post, "/connect/token", ("grant_type", "password"), ("username", user), ("password", ""));
        var client = new HttpClient { BaseAddress = Client.BaseAddress };
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer",
            JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("access_token").GetString());
        return client;
    }

    public Task DisposeAsync()
    {
        if (!process.HasExited)
        {
            process.Kill();
            process.WaitForExit();
        }

        process.Dispose();
        Client?.Dispose();
        return Task.CompletedTask;
    }

    private static string Metadata(string key) => typeof(ServerProcess).Assembly
        .GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value!;
}
