/*
 * Validates users against the Sachbearbeiter table. Password users are checked by comparing an
 * encrypted form of the stored password with the supplied value. Windows users are found by a
 * stored "UID:"+account entry. GetClaimsPrincipal builds the ClaimsPrincipal for an accepted user.
 * Each lookup opens and disposes its own context from the factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

using Serilog;

using Evvovio.Authorization.Server;
using Evvovio.BusinessModel;
using Evvovio.Core;
using Evvovio.Core.Logging;
using Evvovio.Data;
using Evvovio.Legacy;

namespace SeldaRen.Authorization
{
    public class UserValidator : IUserValidator
    {
        public UserValidator(IDataContextFactory<ITabellenContext> tabellenContextFactory)
        {
            this.tabellenContextFactory = tabellenContextFactory;
        }

        public ClaimsPrincipal GetClaimsPrincipal(string user, string authenticationType)
        {
            ArgumentGuard.ThrowIfNullOrEmpty(user, nameof(user));

            // Name and "sub" both carry the upper-cased user, e.g. "abc" becomes "ABC".
            var claims = new List<System.Security.Claims.Claim>
            {
                new System.Security.Claims.Claim(ClaimTypes.Name, user.ToUpperInvariant()),
                new System.Security.Claims.Claim("sub", user.ToUpperInvariant())
            };

            // Debug-Output
            claims.ForEach(c => Log.Verbose("GrantValidationResult: {claim}", c));

            return new ClaimsPrincipal(new ClaimsIdentity(claims, authenticationType));
        }

        public string? GetUserForWindowsAccount(string account)
        {
            // Windows-linked users store "UID:" plus the account name in the password column. An
            // account "abc" is therefore found through Kennwort "UID:abc". The result is null when
            // no row matches.
            string passwordForUser = "UID:" + account;

            using (ITabellenContext context = tabellenContextFactory.CreateContext())
            {
                var sb = context.Sachbearbeiter.FirstOrDefault(x => x.Kennwort == passwordForUser);
                return sb?.Kürzel;
            }
        }

        public bool IsUserValid(string user, string password)
        {
            // A null user is looked up as the empty string instead of failing.
            if (user is null)
            {
                user = string.Empty;
            }

            ISachbearbeiter? sb;

            try
            {
                using (ITabellenContext context = tabellenContextFactory.CreateContext())
                {
                    sb = context.Sachbearbeiter.FirstOrDefault(sb => sb.Kürzel == user);
                }
            }
            catch (System.Data.Common.DbException e)
            {
                Log.Error("Connection to SQL-Server failed.");
                // Only database errors are wrapped; callers see a DataQueryException with the
                // original exception as its inner exception.
                throw new DataQueryException("Sql Abfrage konnte nicht durchgefüht werden.", e);
            }

#pragma warning disable CS8073
            if (sb == null)
            {
                Log.Debug("User '{user}' not found.", user);
                return false;
            }
#pragma warning restore CS8073

            string passwordInDB = sb.Kennwort ?? string.Empty;
            string providedPassword = password ?? string.Empty;

            // If password is UID we have special windows-login
            if (passwordInDB.StartsWith("UID:", StringComparison.OrdinalIgnoreCase))
            {
                // Windows-linked users never pass password validation here; they are matched by
                // GetUserForWindowsAccount.
                Log.Debug("User '{user}' found, but is related to windows account.", user);
                return false;
            }

            // normal Login with password
            passwordInDB = EvvovioCryptography.EncryptText(passwordInDB, "<ENCRYPTION_KEY>");

            // The stored password is encrypted before the comparison, so a match requires the
            // caller to supply that encrypted text; letter case is ignored. A null stored password
            // is encrypted as the empty string.
            if (passwordInDB.Equals(providedPassword, StringComparison.InvariantCultureIgnoreCase))
            {
                Log.Debug("User '{user}' found, password ok.", user);
                return true;
            }

            Log.Error("User '{user}' found, but password wrong.", user);
            return false;
        }

        private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();

        private readonly IDataContextFactory<ITabellenContext> tabellenContextFactory;
    }
}
