/*
 * Serves POST connect/token under the AllowUserAndClient policy. It reads the grant type stored in
 * HttpContext.Items, builds a response dictionary of tokens from the authenticated user's claims
 * plus the claims kept on the context, then appends any extra response data from the context.
 */
using Evvovio.Authorization.Server.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using static Evvovio.Authorization.Constants;

namespace SeldaRen.Authorization;

[Route("connect/token")]
[ApiController]
[Authorize("AllowUserAndClient")]
public sealed class TokenController : ControllerBase
{
    private readonly Evvovio.Authorization.Server.Token.ITokenService tokenService;

    public TokenController(Evvovio.Authorization.Server.Token.ITokenService tokenService)
    {
        this.tokenService = tokenService;
    }

    [HttpPost]
    public async Task<ActionResult<Dictionary<string, object>>> Post()
    {
        // Without a grant_type item the request gets 401 before any token is made.
        if (!HttpContext.Items.TryGetValue("grant_type", out var grantType))
        {
            return Unauthorized();
        }

        var ok = new OkObjectResult(null!);
        var userClaims = HttpContext.User.Claims;
        // Both claim sets are joined as they are, so a claim present in both appears twice in the
        // token.
        userClaims = userClaims.Concat(HttpContext.GetClaimsFromHttpContext());

        var response = new Dictionary<string, object>();

        if (grantType is "client_credentials") // Translates to client only grant type ;)
        {
            response.Add("access_token", tokenService.GenerateAccessToken(userClaims));
        }
        else if (grantType is "password" or "refresh_token" or "windows_auth")
        {
            var clientId = HttpContext.GetClientId();
            // The lifetime is sent as whole seconds; for example, 15 minutes gives 900.
            response.Add("expires_in", (int)TokenProperty.AccessTokenLifeTime.TotalSeconds);
            response.Add("access_token", tokenService.GenerateAccessToken(userClaims));
            response.Add("refresh_token", await tokenService.GenerateRefreshTokenAsync(clientId, userClaims).ConfigureAwait(false));
        }

        var responseDataFromHttpContext = HttpContext.GetResponseDataFromHttpContext();
        if (responseDataFromHttpContext is not null)
        {
            foreach ((var key, var value) in responseDataFromHttpContext)
            {
                // Add throws if a key such as access_token is already present, so extra response
                // data must use other keys.
                response.Add(key, value);
            }
        }

        ok.Value = response;

        return ok;
    }
}
