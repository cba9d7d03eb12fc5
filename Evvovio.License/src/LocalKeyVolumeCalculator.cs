/*
 * Derives a machine-bound local key from the machine name and the serial number of the volume that
 * holds the temp directory, computing it once per instance.
 */
namespace Evvovio.License
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using Evvovio.Core;
    using Evvovio.Core.Localization;

    /// <summary>
    /// Volume based implementation of the local key calculator.
    /// </summary>
    /// <seealso cref="Evvovio.License.ILocalKeyCalculator" />
    public class LocalKeyVolumeCalculator : ILocalKeyCalculator
    {
        private string localKey;

        /// <inheritdoc />
        public string GetLocalKey()
        {
            // The key is cached after the first call, so later volume or name changes are not seen
            // by this instance.
            if (this.localKey == null)
            {
                NativeMethods.GetVolumeInformation(Path.GetPathRoot(Path.GetTempPath()), null, 0, out uint serialNumber, out _, out _, null, 0);

                var b1 = Encoding.UTF8.GetBytes(Environment.MachineName);
                var b2 = BitConverter.GetBytes((int)serialNumber);

                using var sha256 = SHA256.Create();
                // Each input is hashed with SHA-256, the two 32-byte hashes are XORed, and the
                // result is Base64-encoded into a 44-character string.
                this.localKey    = Convert.ToBase64String(BitOperations.Xor(sha256.ComputeHash(b1), sha256.ComputeHash(b2)));
            }
            return this.localKey;
        }
    }
}
