/*
 * Starts the bootstrap as a child dotnet process against a temporary Daten folder and a shell
 * script named SeldaRen.exe, then checks the settings files the bootstrap wrote and the starts.log
 * lines the fake server appended. The script re-runs this test assembly with --fake-server, so
 * every server start lands in FakeServer and writes a "pid arguments" line. Each test instance
 * gets its own temp root, prepared by the constructor before any Run. Dispose kills each logged
 * pid, since a fake server otherwise stays up for a minute.
 */
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SeldaRen.Bootstrap;

/// <summary>
/// Runs the bootstrap as a process with -ini: and -server: against a fake SeldaRen.exe.
/// </summary>
public sealed class BootstrapTests : IDisposable
{
    /// <summary>
    /// DOTNET_HOST_PATH names the running dotnet host when it is set; otherwise "dotnet" is
    /// resolved from PATH.
    /// </summary>
    private static readonly string Dotnet = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet";
    /// <summary>
    /// Every test instance creates a fresh temp subdirectory, so no settings or starts.log carry
    /// over between tests.
    /// </summary>
    private readonly string root = Directory.CreateTempSubdirectory("bootstrap").FullName;

    public BootstrapTests()
    {
        Directory.CreateDirectory(Config);
        // The ini only has to exist; with a missing one the bootstrap ends with -1, as
        // MissingIniOrServer checks.
        File.WriteAllText(Ini, "");
        Directory.CreateDirectory(Path.GetDirectoryName(Server)!);
        // The script passes its own arguments on through "$@" after --fake-server, so
        // BootstrapHost.Main hands them to FakeServer.RunAsync.
        File.WriteAllText(Server, $"#!/bin/sh\nexec \"{Dotnet}\" exec \"{typeof(BootstrapHost).Assembly.Location}\" --fake-server \"$@\"\n");
        // Without the user execute bit the bootstrap could not start the script as a process;
        // SetUnixFileMode is not supported on Windows.
        File.SetUnixFileMode(Server, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
    }

    private string Config => Path.Combine(root, "Daten", "Config");
    private string Ini => Path.Combine(root, "Daten", "Evvovio.ini");
    private string Server => Path.Combine(root, "Server", "SeldaRen.exe");
    private string ServerJson => Path.Combine(Config, "server.json");
    /// <summary>
    /// For example, kind "server" gives Config/&lt;ConfigFactory.MachineName&gt;.server.json.
    /// </summary>
    private string MachineJson(string kind) => Path.Combine(Config, $"{ConfigFactory.MachineName}.{kind}.json");

    [Fact]
    public void LocalMode_WritesMachineSettings_StartsServer_AndReusesTheRunningOne()
    {
        Assert.Equal(0, Run($"-ini:{Ini}", $"-server:{Server}"));

        var url = Url(MachineJson("server"));
        Assert.True((bool)Json(MachineJson("server"))["LocalMode"]!["IsLocalMode"]!);
        Assert.Equal(url, (string)Json(MachineJson("client"))["ServerConnection"]!["Address"]!);
        // Splitting once at the first space drops the pid and leaves exactly the arguments the
        // script received.
        Assert.Equal($"-machinesettings:{MachineJson("server")}", Assert.Single(Starts()).Split(' ', 2)[1]);

        // The second run must find the first fake server healthy and matching, so there is still
        // one start and the url is unchanged.
        Assert.Equal(0, Run($"-ini:{Ini}", $"-server:{Server}"));
        Assert.Single(Starts());
        Assert.Equal(url, Url(MachineJson("server")));
    }

    [Fact]
    public void LocalMode_ForeignServerOnMachinePort_StartsOwnServerOnAnotherPort()
    {
        var foreign = $"http://localhost:{BootstrapBase.GetFreePort()}";
        File.WriteAllText(MachineJson("server"), Kestrel(foreign));
        File.WriteAllText(ServerJson, Kestrel("http://localhost:1"));
        using var listener = FakeServer.Serve(foreign, """{"results":{"LocalMode":{"data":{"IniPath":"other.ini","machineName":"other#1"}}}}""");

        Assert.Equal(0, Run($"-ini:{Ini}", $"-server:{Server}"));

        // The bootstrap moves the machine settings to another url and starts its own server with
        // the base settings path last on its command line.
        Assert.NotEqual(foreign, Url(MachineJson("server")));
        Assert.EndsWith($"-basesettings:{ServerJson}", Assert.Single(Starts()));
    }

    [Theory]
    [InlineData(".missing", "")]
    [InlineData("", ".missing")]
    public void MissingIniOrServer_EndsWithMinusOne(string iniSuffix, string serverSuffix)
    {
        // On Unix a process exit code is seen as 0 to 255, so -1 from Main arrives as 255, which
        // -1 & 0xFF computes.
        Assert.Equal(-1 & 0xFF, Run($"-ini:{Ini}{iniSuffix}", $"-server:{Server}{serverSuffix}"));
        // The run fails before any machine settings are written.
        Assert.False(File.Exists(MachineJson("server")));
    }

    [Fact]
    public void AdvoAllMode_WritesServerJson_PatchesClientJson_AndForwardsArguments()
    {
        var clientJson = Path.Combine(Config, "client.json");
        File.WriteAllText(clientJson, """{"ServerConnection":{"Address":"http://old:1"},"Other":1}""");

        Assert.Equal(0, Run("-advoall", $"-ini:{Ini}", $"-server:{Server}"));

        var url = Url(ServerJson);
        // In -advoall mode the url uses the machine's host name, and server.json gets no LocalMode
        // section.
        Assert.StartsWith($"http://{Environment.MachineName}:", url);
        Assert.Null(Json(ServerJson)["LocalMode"]);
        Assert.Equal(url, (string)Json(clientJson)["ServerConnection"]!["Address"]!);
        // Only ServerConnection.Address is replaced; other keys such as Other keep their values.
        Assert.Equal(1, (int)Json(clientJson)["Other"]!);
        // All bootstrap arguments are forwarded in their order, followed by -basesettings.
        Assert.EndsWith($"-advoall -ini:{Ini} -server:{Server} -basesettings:{ServerJson}", Assert.Single(Starts()));
        Assert.False(File.Exists(MachineJson("server")));
    }

    public void Dispose()
    {
        foreach (var start in Starts())
        {
            // ArgumentException means no process with that pid is running any more.
            try { Process.GetProcessById(int.Parse(start.Split(' ')[0])).Kill(); } catch (ArgumentException) { }
        }
        Directory.Delete(root, true);
    }

    private int Run(params string[] args)
    {
        // The test assembly runs through dotnet exec without --fake-server, so BootstrapHost.Main
        // runs the real bootstrap.
        var startInfo = new ProcessStartInfo(Dotnet) { ArgumentList = { "exec", typeof(BootstrapHost).Assembly.Location } };
        args.ToList().ForEach(startInfo.ArgumentList.Add);
        using var process = Process.Start(startInfo)!;
        // A run that has not ended within 60 seconds fails the test instead of hanging it.
        Assert.True(process.WaitForExit(60_000));
        return process.ExitCode;
    }

    /// <summary>
    /// No log file means no server was started, which gives an empty array.
    /// </summary>
    private string[] Starts() => File.Exists(Path.Combine(Config, "starts.log")) ? File.ReadAllLines(Path.Combine(Config, "starts.log")) : [];

    private static JObject Json(string path) => JObject.Parse(File.ReadAllText(path));

    private static string Url(string path) => (string)Json(path)["Kestrel"]!["Endpoints"]!["Http"]!["Url"]!;

    /// <summary>
    /// Builds settings that hold only Kestrel:Endpoints:Http:Url, the path both Url and FakeServer
    /// read.
    /// </summary>
    private static string Kestrel(string url) => new JObject(new JProperty("Kestrel", new JObject(new JProperty("Endpoints",
        new JObject(new JProperty("Http", new JObject(new JProperty("Url", url)))))))).ToString();
}
