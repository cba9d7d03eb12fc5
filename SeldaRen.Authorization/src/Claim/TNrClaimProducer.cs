/*
 * Looks up the Sachbearbeiter whose Kürzel equals the principal's sub claim and yields at most one
 * TNr claim holding that Sachbearbeiter's terminal number; TNrRequiredClaim then demands this
 * claim type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

using Evvovio.Authorization.Server.Claim;
using Evvovio.BusinessModel;
using Evvovio.Data;

namespace SeldaRen.Authorization.Claim
{
    /// <summary>
    /// Adds the terminal number (TNr) of the user's Sachbearbeiter to the token.
    /// </summary>
    public class TNrClaimProducer : IServerClaimGenerator
    {
        /// <summary>
        /// The claim type of the terminal number.
        /// </summary>
        public const string ClaimType = "TNr";

        public IEnumerable<System.Security.Claims.Claim> GenerateClaims(IServiceProvider serviceProvider, HttpContext context, ClaimsPrincipal principal)
        {
            var user = principal.Claims.FirstOrDefault(c => c.Type == "sub")?.Value;
            // A principal without a sub value gets no TNr claim at all.
            if (string.IsNullOrEmpty(user))
            {
                yield break;
            }

            // The context lives only while the claims are enumerated and is disposed when
            // enumeration ends or the enumerator is disposed.
            using var tabellenContext = serviceProvider.GetRequiredService<IDataContextFactory<ITabellenContext>>().CreateContext();
            var sb = tabellenContext.Sachbearbeiter.FirstOrDefault(x => x.Kürzel == user);
            // No matching Sachbearbeiter yields no claim, while a match whose Terminalnummer is
            // null yields a claim with an empty value.
            if (sb != null)
            {
                yield return new System.Security.Claims.Claim(ClaimType, sb.Terminalnummer ?? string.Empty);
            }
        }
    }
}
