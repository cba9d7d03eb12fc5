/*
 * Verifies RSA signatures over the SHA-256 of a license's payload, checking the main signature
 * with the public key given at construction. A portable license must also pass a second check: its
 * PortableSignature is verified against PortableKey over the combined Data and PortableData
 * payload.
 */
using Evvovio.Core;
using Evvovio.Core.Localization;
using System.Security.Cryptography;

namespace Evvovio.License
{
    public class LicenseRSASignatureValidator : ILicenseSignatureValidator
    {
        private static readonly ILocalizationService Localizer = Evvovio.License.Localizer.Instance;

        private readonly string publicKey;

        public LicenseRSASignatureValidator(string publicKey)
        {
            this.publicKey = publicKey;
        }

        public string? PortableKey { get; set; }

        public bool IsValid(Evvovio.License.License license)
        {
            ArgumentGuard.ThrowIfNull(license, nameof(license));

            // license is typed License here, so this binds to the Data-only payload even for a
            // portable license.
            var payload = license.GetPayload();

            // The imported key replaces the key size given to the constructor.
            using var rsa = new RSACryptoServiceProvider(4096);
            rsa.FromXmlString(publicKey);

            using SHA256 sha256 = SHA256.Create();
            // An empty hash fails without verifying, and malformed Base64 throws FormatException.
            if (string.IsNullOrEmpty(license.Signature.Hash) ||
                !rsa.VerifyData(payload, sha256, Convert.FromBase64String(license.Signature.Hash)))
            {
                return false;
            }

            return license is PortableLicense portableLicense
                ? IsValid(portableLicense)
                : true;
        }

        private bool IsValid(PortableLicense portableLicense)
        {
            // A missing key throws rather than returning false.
            if (string.IsNullOrEmpty(this.PortableKey))
            {
                throw new InvalidOperationException(Localizer.Localize("There is no key for the portable license."));
            }

            var payload = portableLicense.GetPayload();

            using var rsa = new RSACryptoServiceProvider(4096);
            rsa.FromXmlString(this.PortableKey);

            using SHA256 sha256 = SHA256.Create();
            return
                !string.IsNullOrEmpty(portableLicense.PortableSignature.Hash) &&
                rsa.VerifyData(payload, sha256, Convert.FromBase64String(portableLicense.PortableSignature.Hash));
        }
    }
}
