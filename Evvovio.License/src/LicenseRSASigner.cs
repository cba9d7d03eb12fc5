/*
 * Signs licenses with an RSA private key over the SHA-256 of their payload and stores the Base64
 * signature in the license. The work is synchronous, and the returned task is already complete.
 */
using Evvovio.Core;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Evvovio.License
{
    public class LicenseRSASigner : ILicenseSigner
    {
        private readonly string privateKey;

        public LicenseRSASigner(string privateKey)
        {
            this.privateKey = privateKey;
        }

        public Task SignLicenseAsync(License license)
        {
            ArgumentGuard.ThrowIfNull(license, nameof(license));

            // For a portable license only PortableSignature is set, over Data plus PortableData;
            // Signature.Hash is left unchanged.
            if (license is PortableLicense portableLicense)
            {
                 SignPortableLicense(portableLicense);
                 return Task.CompletedTask;
            }

            var payload = license.GetPayload();

            using var rsa = new RSACryptoServiceProvider(4096);
            rsa.FromXmlString(this.privateKey);

            using (SHA256 sha256 = SHA256.Create())
            {
                var hash = rsa.SignData(payload, sha256);
                license.Signature.Hash = Convert.ToBase64String(hash);
                return Task.CompletedTask;
            }
        }

        private void SignPortableLicense(PortableLicense portableLicense)
        {
            var payload = portableLicense.GetPayload();

            using var rsa = new RSACryptoServiceProvider(4096);
            // Uses the same private key as ordinary licenses, while the validator checks portable
            // signatures against PortableKey, so this signer needs the key pair that matches it.
            rsa.FromXmlString(this.privateKey);

            using (SHA256 sha256 = SHA256.Create())
            {
                var hash = rsa.SignData(payload, sha256);
                portableLicense.PortableSignature.Hash = Convert.ToBase64String(hash);
                return;
            }
        }

    }
}
