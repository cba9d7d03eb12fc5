/*
 * Exercises the shared server's token endpoint and the clerk list it serves. The password,
 * refresh-token and client-credentials grants are covered, along with the refusals that answer 401
 * with a quoted reason. Token posts a form through the fixture's Send, which adds the client's
 * Basic credentials, checks for 200 and returns the parsed JSON. CallAllowUser sends a Bearer
 * token to a CRUD route and returns only the status code. The status tells a token that carries a
 * user (200) from one without a user (403).
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;

namespace SeldaRen.Tests;

[Collection("server")]
public class TokenTests
{
    private readonly ServerProcess server;

    public TokenTests(ServerProcess server) => this.server = server;

    [Fact]
    public async Task Password_GivesTokens_AccessTokenPassesAllowUser()
    {
        // The name is lower case while the clerk was inserted as AB, so this test also requires
        // that the lookup accepts either case.
        var tokens = await Token(("grant_type", "password"), ("username", "ab"), ("password", ""));

        // 1800 seconds is a 30-minute access-token lifetime.
        Assert.Equal(1800, tokens.GetProperty("expires_in").GetInt32());
        Assert.False(string.IsNullOrEmpty(tokens.GetProperty("refresh_token").GetString()));
        Assert.Equal(HttpStatusCode.OK, await CallAllowUser(tokens.GetProperty("access_token").GetString()));
    }

    [Fact]
    public async Task RefreshToken_IsRevokedWhenUsed()
    {
        var refreshToken = (await Token(("grant_type", "password"), ("username", "AB"), ("password", ""))).GetProperty("refresh_token").GetString();

        // The first use must succeed before the same token is replayed on the next line; reversing
        // the two calls would test nothing.
        var renewed = await Token(("grant_type", "refresh_token"), ("refresh_token", refreshToken));
        using var again = await server.Send(HttpMethod.Post, "/connect/token", ("grant_type", "refresh_token"), ("refresh_token", refreshToken));

        Assert.Equal(HttpStatusCode.OK, await CallAllowUser(renewed.GetProperty("access_token").GetString()));
        Assert.Equal(HttpStatusCode.Unauthorized, again.StatusCode);
        Assert.Equal("\"Invalid refresh token\"", await again.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ClientCredentials_GivesOnlyAnAccessToken_WithoutUser()
    {
        var tokens = await Token(("grant_type", "client_credentials"));

        // Exactly one property is allowed: neither a refresh_token nor an expires_in may appear
        // for this grant.
        Assert.Equal(new[] { "access_token" }, tokens.EnumerateObject().Select(p => p.Name));
        // 403 rather than 401: the token is valid, but it names no user.
        Assert.Equal(HttpStatusCode.Forbidden, await CallAllowUser(tokens.GetProperty("access_token").GetString()));
    }

    /// <summary>
    /// Cases: a wrong password for a clerk who has none; WU, whose Kennwort is a UID entry, refused
    /// by the password grant; the correct user with a wrong client secret; and a grant type the
    /// endpoint rejects.
    /// </summary>
    [Theory]
    [InlineData("grant_type=password&username=AB&password=wrong", null, "\"Invalid user\"")]
    [InlineData("grant_type=password&username=WU&password=", null, "\"Invalid user\"")]
    [InlineData("grant_type=password&username=AB&password=", "wrong-secret", "\"Invalid client\"")]
    [InlineData("grant_type=authorization_code", null, "\"Unsupported grant type\"")]
    public async Task Refusals_Answer401WithTheReason(string form, string secret, string body)
    {
        // The request is built by hand instead of through Send so that the Basic header can carry
        // a different secret.
        using var request = new HttpRequestMessage(HttpMethod.Post, "/connect/token")
        {
            Content = new StringContent(form, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded"),
        };
        // A null secret falls back to the real one, so only the third case fails at client
        // authentication.
        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(
            System.Text.Encoding.UTF8.GetBytes($"{ServerProcess.ClientId}:{secret ?? ServerProcess.ClientSecret}")));

        using var response = await server.Client.SendAsync(request);

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        Assert.Equal(body, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task UserList_GivesTheClerksWithTheirLoginType()
    {
        using var response = await server.Send(HttpMethod.Get, "/login/userlist");
        // Each entry is keyed by its kürzel property and maps to its numeric authType.
        var users = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.EnumerateArray()
            .ToDictionary(u => u.GetProperty("kürzel").GetString(), u => u.GetProperty("authType").GetInt32());

        Assert.Equal(0, users["AB"]); // NoPassword
        Assert.Equal(1, users["WU"]); // WindowsUser
    }

    private async Task<JsonElement> Token(params (string, string)[] form)
    {
        using var response = await server.Send(HttpMethod.Post, "/connect/token", form);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    private async Task<HttpStatusCode> CallAllowUser(string accessToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, "/crud/DataDispatcher?timestamp=2020-01-01");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        using var response = await server.Client.SendAsync(request);
        return response.StatusCode;
    }
}
