/*
 * Derives a customer key from the database path and the stamp reported by the license store. Each
 * is hashed with SHA-256 separately, the two 32-byte hashes are XORed, and the result is Base64
 * encoded, so a change to either input changes the key.
 */
using Evvovio.Core;
using System.Security.Cryptography;
using System.Text;

namespace Evvovio.License
{
    public class CustomerKeyDatabaseCalculator : ICustomerKeyCalculator
    {
        private readonly string databasePath;
        private readonly ILicenseStore licenseStore;

        public CustomerKeyDatabaseCalculator(string databasePath, ILicenseStore licenseStore)
        {
            this.databasePath = databasePath;
            this.licenseStore = licenseStore;
        }

        public string GetCustomerKey()
        {
            var dataMax = licenseStore.GetStamp();

            using var sha256 = SHA256.Create();
            return Convert.ToBase64String(BitOperations.Xor(sha256.ComputeHash(Encoding.UTF8.GetBytes(databasePath)),
                sha256.ComputeHash(BitConverter.GetBytes(dataMax))));
        }
    }
}
