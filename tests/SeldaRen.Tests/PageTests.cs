/*
 * Requests a path no route serves and checks both the 404 status and the German not-found page
 * text in the body.
 */
using System.Net;

namespace SeldaRen.Tests;

[Collection("server")]
public class PageTests
{
    private readonly ServerProcess server;

    public PageTests(ServerProcess server) => this.server = server;

    [Fact]
    public async Task UnknownPath_AnswersWithThe404Page()
    {
        using var response = await server.Client.GetAsync("/no/such/page");

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        Assert.Contains("404 - Seite nicht gefunden", await response.Content.ReadAsStringAsync());
    }
}
