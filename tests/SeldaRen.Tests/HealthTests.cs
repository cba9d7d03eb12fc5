/*
 * Reads the /health JSON of the shared server and checks three of its reports: maintenance off
 * with minimum version 0.0, a loaded plug-in whose Class is CrudPlugIn, and LocalMode data naming
 * the ini in the server folder and the machine name followed by "#".
 */
using System.Text.Json;

namespace SeldaRen.Tests;

[Collection("server")]
public class HealthTests
{
    private readonly ServerProcess server;

    public HealthTests(ServerProcess server) => this.server = server;

    [Fact]
    public async Task Health_ReportsMaintenancePluginsAndLocalMode()
    {
        using var response = await server.Client.GetAsync("/health");
        // Values under data are compared as strings, because the report carries them as strings
        // ("False", "0.0").
        var results = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("results");

        var maintenance = results.GetProperty("Maintenance").GetProperty("data");
        Assert.Equal("False", maintenance.GetProperty("isInMaintenanceMode").GetString());
        Assert.Equal("0.0", maintenance.GetProperty("minimumVersion").GetString());
        Assert.Contains(results.GetProperty("Plugins").GetProperty("data").EnumerateObject(),
            p => p.Value.GetProperty("Class").GetString() == "CrudPlugIn");
        var localMode = results.GetProperty("LocalMode").GetProperty("data");
        Assert.Equal(Path.Combine(server.Folder, "Evvovio.ini"), localMode.GetProperty("IniPath").GetString());
        Assert.StartsWith(Environment.MachineName + "#", localMode.GetProperty("machineName").GetString());
    }
}
