/*
 * Turns a user object into an identifier. A string passes through unchanged, and a ClaimsPrincipal
 * yields its 'sub' claim. A principal without that claim falls back to a database lookup by
 * identity name, which returns the matching Sachbearbeiter's Kürzel. Any other type throws
 * ArgumentException.
 */
using Evvovio.Core;
using Evvovio.Core.Logging;
using Evvovio.Security;
using Serilog;

namespace SeldaRen.Data
{
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;
  using System.Security.Claims;
  using Evvovio.Data;
  using BusinessModel;
  using Core.Localization;
  using Localization;

  public class UserResolver : IUserResolver
  {
    private static readonly ILocalizationService Localizer = SeldaRen.Localization.Localizer.Instance;
    private readonly IDataContextFactory<IEvvovioContext> dataContextFactory;

    public UserResolver(IDataContextFactory<IEvvovioContext> dataContextFactory)
    {
      this.dataContextFactory = dataContextFactory;
    }

    public object GetUserId(object user)
    {
      ArgumentGuard.ThrowIfNull(user);

      if (user is string userId)
        return userId;

      if (user is ClaimsPrincipal claimsPrincipal)
      {
        // Only the first 'sub' claim counts, and an empty value is treated the same as a missing
        // claim.
        var subClaim = claimsPrincipal.Claims.FirstOrDefault(x => x.Type == @"sub")?.Value;
        if (string.IsNullOrEmpty(subClaim))
        {
          if (TryGetEvvovioUserByPrincipalName(claimsPrincipal, out var evvovioUser))
          {
            return evvovioUser;
          }

          throw new System.ArgumentException(Localizer.Localize(@"User has no 'sub' claim."));
        }

        return subClaim;
      }

      throw new System.ArgumentException(Localizer.Localize(@"User is not of type '{0}'", nameof(ClaimsPrincipal)), nameof(user));
    }

    private bool TryGetEvvovioUserByPrincipalName(ClaimsPrincipal claimsPrincipal, [NotNullWhen(true)] out string user)
    {
      var userName = claimsPrincipal.Identity?.Name;
      if (string.IsNullOrEmpty(userName))
      {
        user = null;
        return false;
      }

      using var context = dataContextFactory.CreateContext();
      context.ChangeTracker.TrackEntities = false;

      // Compares Kennwort with the identity name prefixed by UID:, so the name abc matches
      // Kennwort 'UID:abc', and returns the first match's Kürzel.
      user = context.Sachbearbeiter
        .Where(x => x.Kennwort == "UID:" + userName)
        .Select(x => x.Kürzel)
        .FirstOrDefault();
      // A matching row whose Kürzel is empty counts as not found.
      return !string.IsNullOrEmpty(user);
    }
  }
}
