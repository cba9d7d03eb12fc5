/*
 * Starts a separate server whose required minimum version is above its own and checks that it
 * comes up in maintenance mode. /health then answers 503 while still reporting isInMaintenanceMode
 * as "True", and an ordinary endpoint such as /login/userlist answers 503 as well.
 */
using System.Net;
using System.Text.Json;

namespace SeldaRen.Tests;

/// <summary>
/// The server, started with a minimum version above its own.
/// </summary>
public class MaintenanceServerProcess : ServerProcess
{
    protected override string MinServerVersion => "99.0";
}

public class MaintenanceTests : IClassFixture<MaintenanceServerProcess>
{
    private readonly ServerProcess server;

    public MaintenanceTests(MaintenanceServerProcess server) => this.server = server;

    [Fact]
    public async Task BelowTheMinimumVersion_TheServerStartsInMaintenanceMode()
    {
        using var health = await server.Client.GetAsync("/health");
        using var request = await server.Send(HttpMethod.Get, "/login/userlist");

        var data = JsonDocument.Parse(await health.Content.ReadAsStringAsync()).RootElement
            .GetProperty("results").GetProperty("Maintenance").GetProperty("data");
        Assert.Equal(HttpStatusCode.ServiceUnavailable, health.StatusCode);
        Assert.Equal("True", data.GetProperty("isInMaintenanceMode").GetString());
        Assert.Equal(HttpStatusCode.ServiceUnavailable, request.StatusCode);
    }
}
