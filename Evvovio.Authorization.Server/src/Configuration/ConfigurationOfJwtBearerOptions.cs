/*
 * Gives JwtBearerOptions the token validation parameters from the token service's key service. The
 * named overload ignores the name, so every JWT bearer scheme configured through this class gets
 * the same parameters and keeps claim names such as sub unmapped.
 */
using Evvovio.Authorization.Server.Token;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.Options;

namespace Evvovio.Authorization.Server.Configuration
{
    internal sealed class ConfigurationOfJwtBearerOptions
        : IConfigureNamedOptions<JwtBearerOptions>
    {
        private readonly ITokenService tokenService;

        public ConfigurationOfJwtBearerOptions(ITokenService tokenService)
        {
            this.tokenService = tokenService;
        }

        public void Configure(string name, JwtBearerOptions options)
        {
            Configure(options);
        }

        public void Configure(JwtBearerOptions options)
        {
            options.TokenValidationParameters = tokenService.KeyService.ValidationParameters;
            // Keeps "sub" as it is; the token handler would otherwise rename it to nameidentifier.
            options.MapInboundClaims = false;
        }
    }
}
