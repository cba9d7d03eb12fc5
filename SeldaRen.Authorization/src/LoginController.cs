/*
 * Exposes the user directory for the login screen behind the "AllowStrongClient" policy. Each
 * Sachbearbeiter row becomes a LoginUser whose AuthType is derived from the stored password field.
 * Clients can therefore choose between no-password, Windows and password login without ever
 * receiving the password itself.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Evvovio.BusinessModel;
using Evvovio.Common.Login;
using Evvovio.Core;

namespace SeldaRen.Authorization
{
    [ApiController]
    [Route("login")]
    [Authorize("AllowStrongClient")]
    public class LoginController : ControllerBase
    {
        public LoginController(ITabellenContext context)
        {
            this.context = context;
            // Rows are only read here, so change tracking is switched off for the injected
            // context.
            this.context.ChangeTracker.TrackEntities = false;
        }

        [HttpGet]
        [Route("userlist")]
        public virtual IEnumerable<LoginUser> GetUserList()
        {
            // AsEnumerable moves the projection into memory. The returned sequence is lazy, so the
            // query runs when the result is enumerated for serialization.
            return this.context.Sachbearbeiter.AsEnumerable().Select(sb =>
            {
                var loginUser = new LoginUser { Kürzel = sb.Kürzel, Name = sb.Name, Terminalnummer = sb.Terminalnummer };

                // Classification, shared with GetSingleUser: a null or empty password gives
                // NoPassword; a "UID:" prefix in any letter case, e.g. "uid:abc", gives
                // WindowsUser; anything else gives PasswordUser.
                if (string.IsNullOrEmpty(sb.Kennwort))
                {
                    loginUser.AuthType = LoginUserTyp.NoPassword;
                }
                else if (sb.Kennwort.StartsWith("UID:", System.StringComparison.CurrentCultureIgnoreCase))
                {
                    loginUser.AuthType = LoginUserTyp.WindowsUser;
                }
                else
                {
                    loginUser.AuthType = LoginUserTyp.PasswordUser;
                }

                return loginUser;
            });
        }

        [HttpGet]
        [Route("user/sb/{kürzel}")]
        public virtual LoginUser? GetSingleUser(string kürzel)
        {
            ArgumentGuard.ThrowIfNull(kürzel, nameof(kürzel));

            // A Kürzel with no matching row yields null rather than an error.
            var sb = this.context.Sachbearbeiter.FirstOrDefault(x => x.Kürzel == kürzel);
            if (sb == null)
            {
                return null;
            }

            // Only Kürzel and Name are copied here; Terminalnummer is left unset, and AuthType is
            // derived below.
            var loginUser = new LoginUser { Kürzel = sb.Kürzel, Name = sb.Name };

            if (string.IsNullOrEmpty(sb.Kennwort))
            {
                loginUser.AuthType = LoginUserTyp.NoPassword;
            }
            else if (sb.Kennwort.StartsWith("UID:", System.StringComparison.CurrentCultureIgnoreCase))
            {
                loginUser.AuthType = LoginUserTyp.WindowsUser;
            }
            else
            {
                loginUser.AuthType = LoginUserTyp.PasswordUser;
            }

            return loginUser;
        }

        private readonly ITabellenContext context;
    }
}
