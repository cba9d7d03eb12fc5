using System;
using System.Collections.Generic;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;

namespace Evvovio.Authorization.Server.Claim
{
    /// <summary>
    /// Generates claims on the server for an authenticated user; they are included in the token.
    /// </summary>
    public interface IServerClaimGenerator
    {
        IEnumerable<System.Security.Claims.Claim> GenerateClaims(IServiceProvider serviceProvider, HttpContext context, ClaimsPrincipal principal);
    }
}
