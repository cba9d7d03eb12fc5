using System.Diagnostics;
using System.Net;
using Newtonsoft.Json.Linq;

namespace SeldaRen.Bootstrap;

/// <summary>
/// Stands in for SeldaRen.exe in the tests: appends its pid and arguments to "starts.log" beside
/// its settings file, listens on the settings' Kestrel http url and answers /health with the
/// LocalMode data the server reports (the ini beside the Config folder, machine name#session).
/// It ends after a minute.
/// </summary>
internal static class FakeServer
{
    public static async Task<int> RunAsync(string[] args)
    {
        string Arg(string name) => args.FirstOrDefault(x => x.StartsWith(name, StringComparison.Ordinal))?[name.Length..];

        var settings = Arg("-machinesettings:") ?? Arg("-basesettings:");
        var configFolder = Path.GetDirectoryName(settings)!;
        var url = JObject.Parse(File.ReadAllText(settings))["Kestrel"]!["Endpoints"]!["Http"]!["Url"]!.Value<string>();
        File.AppendAllText(Path.Combine(configFolder, "starts.log"), $"{Environment.ProcessId} {string.Join(' ', args.Skip(1))}\n");

        var health = new JObject(new JProperty("results", new JObject(new JProperty("LocalMode", new JObject(new JProperty("data", new JObject(
            new JProperty("IniPath", Path.Combine(Directory.GetParent(configFolder)!.FullName, "Evvovio.ini")),
            new JProperty("machineName", $"{Environment.MachineName}#{Process.GetCurrentProcess().SessionId}"))))))));

        using var listener = Serve(url, health.ToString());
        await Task.Delay(TimeSpan.FromMinutes(1)).ConfigureAwait(false);
        return 0;
    }

    /// <summary>
    /// Answers every request under url with the body.
    /// </summary>
    internal static HttpListener Serve(string url, string body)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(url + "/");
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync().ConfigureAwait(false);
                var bytes = System.Text.Encoding.UTF8.GetBytes(body);
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes).ConfigureAwait(false);
                context.Response.Close();
            }
        });
        return listener;
    }
}
