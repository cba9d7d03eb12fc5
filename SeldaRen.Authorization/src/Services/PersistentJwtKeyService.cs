/*
 * Supplies the symmetric signing key and the validation settings for JWTs. The key is kept in the
 * Vorgaben table under Art "jwt_key", so it survives restarts. The constructor loads the stored
 * key or, on first use, creates and saves a random one. SecurityKey and ValidationParameters are
 * both built from that key string.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using Microsoft.IdentityModel.Tokens;

using Evvovio.Authorization.Server.Token;
using Evvovio.BusinessModel;
using Evvovio.Core;

namespace SeldaRen.Authorization.Services
{
    public class PersistentJwtKeyService : IJwtKeyService
    {
        public PersistentJwtKeyService(string issuer, ITabellenContext tabellenContext)
        {
            ArgumentGuard.ThrowIfNull(tabellenContext, nameof(tabellenContext));

            this.Issuer = issuer;

            // SingleOrDefault throws if more than one "jwt_key" row exists.
            var storedJwtKey = tabellenContext.Vorgaben.Where(v => v.Art == JwtKey).SingleOrDefault();
            if (storedJwtKey == null)
            {
                // Default JWT-Key creation
                byte[] keyBytes = new byte[32];
                using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(keyBytes);
                    // 32 random bytes encode to a 44-character Base64 string; that string, not the
                    // raw bytes, is the key.
                    key = Convert.ToBase64String(keyBytes);

                    // save to the database
                    var jwtKey = tabellenContext.Create<IVorgabe>();
                    jwtKey.Art = JwtKey;
                    jwtKey.Wert = key;
                    jwtKey.Sachbearbeiter = "T0";
                    tabellenContext.SaveChanges();
                }
            }
            else
            {
                key = storedJwtKey.Wert;
            }

            // The issuer string also serves as the only valid audience. Tokens are still accepted
            // up to one minute past their lifetime bounds.
            ValidationParameters = new TokenValidationParameters
            {
                ValidateIssuer = true,
                ValidateAudience = true,
                ValidateLifetime = true,
                ValidateIssuerSigningKey = true,

                ValidIssuer = issuer,
                ValidAudience = issuer,
                IssuerSigningKey = SecurityKey,
                ClockSkew = TimeSpan.FromMinutes(1)
            };
        }

        /// <seealso cref="IJwtKeyService.Issuer" />
        public string Issuer { get; init; }

        /// <seealso cref="IJwtKeyService.SecurityKey" />
        public SecurityKey SecurityKey => new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key));

        /// <seealso cref="IJwtKeyService.ValidationParameters" />
        public TokenValidationParameters ValidationParameters { get; init; }

        /// <summary>
        /// Holds the Base64 text. SecurityKey encodes it as UTF-8, so the 44 characters give a
        /// 44-byte symmetric key, and each read creates a new key object.
        /// </summary>
        private string key;

        private const string JwtKey = "jwt_key";
    }
}
