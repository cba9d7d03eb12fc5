/*
 * Supplies the HMAC signing key and the validation settings for JWTs. The constructor loads the
 * key text from a file in the working directory, or makes a random key, and builds the key and
 * parameters from it. It writes a newly made key to that file so later runs reuse it.
 */
using System.Security.Cryptography;
using System.Text;
using Evvovio.Core.Extensions;
using Evvovio.Core.Logging;
using Microsoft.IdentityModel.Tokens;
using Serilog;

namespace Evvovio.Authorization.Server.Token;

internal sealed class DefaultJwtKeyService : IJwtKeyService
{
    private const string KeyFile = "JWTKey.key";

    public DefaultJwtKeyService(string issuer)
    {
        Issuer = issuer;
        string key = string.Empty;

        var keyFileExists = File.Exists(KeyFile);
        if (keyFileExists)
        {
            key = File.ReadAllText(KeyFile);
        }
        else
        {
            Log.Debug("JWT Key does not exist physically. Hence one is generated.");

            // The 32 random bytes become a 44-character Base64 string, and that string's UTF-8
            // bytes, not the decoded bytes, form the key.
            var randomKey = new byte[32];
            using var rng = RandomNumberGenerator.Create();
            rng.GetBytes(randomKey);

            key = Convert.ToBase64String(randomKey);

            Log.Debug("Generated jwt key.");
        }

        // The file text is used verbatim, so any change to the file, even whitespace, changes the
        // key.
        SecurityKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key));
        // The issuer is also the only accepted audience, which matches how tokens are written;
        // expiry checks allow one minute of skew.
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

        if (keyFileExists)
            return;

        try
        {
            Log.Debug("Saving the key into JWTKey.key file.");
            using (var stream = File.Create(KeyFile)) // Will always overwrite
            {
                Log.Debug($"Absolute path after file is generated: {stream.Name}");
                byte[] data = Encoding.UTF8.GetBytes(key);
                stream.Write(data, 0, data.Length);
            }
        }
        catch (Exception ex) when (ex.IsFileSystemException())
        {
            // If saving fails, the key lives only in memory, so the next start makes a new key and
            // earlier tokens stop validating.
            Log.Error($"Could not save the key, due to: {ex.Message}");
        }
    }

    public SecurityKey SecurityKey { get; }
    public string Issuer { get; init; }
    public TokenValidationParameters ValidationParameters { get; init; }

    private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();
}
