/*
 * Holds the required claims that ClaimsAuthorizationHandler checks by type; the sequence is stored
 * exactly as passed.
 */
using System.Collections.Generic;

namespace Evvovio.Authorization.Server.Claim
{
    public sealed class RequiredClaims : IRequiredClaims
    {
        public RequiredClaims(IEnumerable<IRequiredClaim> claims)
        {
            Claims = claims;
        }

        public IEnumerable<IRequiredClaim> Claims { get; }
    }
}
