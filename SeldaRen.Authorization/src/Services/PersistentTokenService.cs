/*
 * Issues access and refresh tokens, and keeps refresh tokens in the database so each can be
 * revoked once. GenerateRefreshTokenAsync signs a JWT, stores its SHA-256 hash, expiry, client id
 * and encoded claims payload, and returns the hash to the caller. RevokeRefreshTokenAsync looks
 * that hash up, deletes the row and returns the stored claims. An hourly recurring task removes
 * rows whose expiry has passed.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

using Microsoft.IdentityModel.Tokens;

using Serilog;

using Evvovio.Authorization.Server.Token;
using Evvovio.Core;
using Evvovio.Core.Localization;
using Evvovio.Core.Logging;
using Evvovio.Core.RecurringTasks;
using Evvovio.Data;

namespace SeldaRen.Authorization.Services
{
    using Claim = System.Security.Claims.Claim;

    public sealed class PersistentTokenService : TokenServiceBase
    {
        private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();
        private readonly IDataContextFactory dataContextFactory;
        private static readonly ILocalizationService Localizer = SeldaRen.Authorization.Localizer.Instance;

        public PersistentTokenService(IDataContextFactory dataContextFactory, IJwtKeyService jwtKeyService, IRecurringTaskService recurringTaskService, bool deleteExpiredTokens = true) : base(jwtKeyService)
        {
            ArgumentGuard.ThrowIfNull(recurringTaskService, nameof(recurringTaskService));

            this.dataContextFactory = dataContextFactory;

            // Passing false skips the cleanup registration. Expired rows then stay in the database
            // until a revoke attempt finds and deletes them.
            if (deleteExpiredTokens)
            {
                // Each run creates its own data context and deletes every token whose Expires lies
                // before the current UTC time. All deletions are saved once per batch, and nothing
                // is saved when no token has expired.
                recurringTaskService.AddTask(new RecurringTask(() =>
                {
                    IDataContext context = this.dataContextFactory.CreateContext();
                    Log.Debug("Starting garbage collection of expired refresh tokens");
                    var expiredTokens = context.Query<IRefreshToken>().Where(token => token.Expires < DateTime.UtcNow).ToList();
                    if (expiredTokens.Any())
                    {
                        foreach (var token in expiredTokens)
                        {
                            Log.Debug($"Expired Token: {token.Id} for client {token.Client}");
                            context.Delete(token);
                        }

                        context.SaveChanges();
                    }

                    return;
                }, new IntervalRecurrence(TimeSpan.FromHours(1))));
            }
        }

        #region ITokenService Members

        /// <seealso cref="ITokenService.GenerateAccessToken" />
        public override string GenerateAccessToken(IEnumerable<Claim>? claims = null)
        {
            // Access tokens are not stored; they are only signed through the base class's
            // GenerateTokenInternal.
            return GenerateTokenInternal(TokenKind.AccessToken, claims);
        }

        /// <seealso cref="ITokenService.GenerateRefreshTokenAsync" />
        public override async Task<string> GenerateRefreshTokenAsync(string clientId, IEnumerable<Claim>? claims = null)
        {
            IDataContext dataContext = this.dataContextFactory.CreateContext();

            string token = GenerateTokenInternal(TokenKind.RefreshToken, claims);
            // The hash, not the JWT, is both stored and returned. The caller's refresh token value
            // is therefore this hash, and RevokeRefreshTokenAsync matches on it.
            string tokenHash = ComputeSha256Hash(token);

            JwtSecurityToken jwtTokenData = (JwtSecurityToken)new JwtSecurityTokenHandler().ReadToken(token);
            // EncodedPayload is the Base64Url-encoded JSON part of the token. ValidTo is its
            // expiry in UTC, which matches the UtcNow comparisons elsewhere in this class.
            string claimsPayload = jwtTokenData.EncodedPayload;
            var expiration = jwtTokenData.ValidTo;

            IRefreshToken refreshToken = dataContext.Create<IRefreshToken>();
            refreshToken.Hash = tokenHash;
            refreshToken.Expires = expiration;
            refreshToken.Client = clientId;
            refreshToken.Claims = claimsPayload;

            await dataContext.SaveChangesAsync().ConfigureAwait(false);

            return tokenHash;
        }

        /// <seealso cref="ITokenService.RevokeRefreshTokenAsync" />
        public override async Task<TokenRevocationResult> RevokeRefreshTokenAsync(string refreshToken)
        {
            Log.Debug("Revoking token.");

            ArgumentGuard.ThrowIfNullOrEmpty(refreshToken, nameof(refreshToken));

            IDataContext dataContext = this.dataContextFactory.CreateContext();
            // An unknown hash yields a default TokenRevocationResult without changing the
            // database.
            IRefreshToken? token = dataContext.Query<IRefreshToken>().FirstOrDefault(token => token.Hash == refreshToken);

            if (token is null)
            {
                Log.Debug("Token ist in der Datenbank nicht vorhanden.");
                return new TokenRevocationResult();
            }

            // An expired token is deleted here and gets the same default result as an unknown one,
            // so no claims are returned for it.
            if (DateTime.UtcNow > token.Expires)
            {
                Log.Debug("Token ist abgelaufen.");
                dataContext.Delete(token);
                await dataContext.SaveChangesAsync().ConfigureAwait(false);
                return new TokenRevocationResult();
            }

            var result = new Dictionary<string, object>();

            if (!string.IsNullOrEmpty(token.Claims))
            {
                // The stored payload is decoded back to JSON, and each claim becomes a dictionary
                // entry holding its value as text. For example, {"sub":"ABC","exp":123} gives
                // "sub" → "ABC" and "exp" → "123"; arrays become their JSON text.
                var nodes = JsonSerializer.Deserialize<JsonObject>(Base64UrlEncoder.Decode(token.Claims));

                if (nodes is null)
                {
                    Log.Error("Claims vorhanden, können aber nicht deserialisiert werden.");
                    Log.Verbose("Claims: " + token.Claims);
                    throw new InvalidOperationException(Localizer.Localize("Die Claims sind vorhanden, aber konnten nicht deserialisiert werden"));
                }

                foreach (var c in nodes)
                {
                    result.Add(c.Key, c.Value.ToString());
                }
            }

            // Deleting the row before returning makes each refresh token redeemable only once.
            dataContext.Delete(token);
            await dataContext.SaveChangesAsync().ConfigureAwait(false);

            return new TokenRevocationResult(true, result);
        }

        #endregion ITokenService Members
    }
}
