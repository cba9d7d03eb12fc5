/*
 * Reads the whole stream as text and deserializes it with Newtonsoft.Json. It picks
 * PortableLicense when the raw text contains "PortableData" anywhere, and License otherwise; empty
 * input throws InvalidDataException.
 */
using Evvovio.Core;
using Evvovio.Core.Localization;
using Newtonsoft.Json;

namespace Evvovio.License
{
    public static class LicenseJsonReader
    {
        private static readonly ILocalizationService Localizer = Evvovio.License.Localizer.Instance;

        public static License ReadLicense(Stream stream)
        {
            ArgumentGuard.ThrowIfNull(stream, nameof(stream));

            // Disposing the reader also closes the caller's stream.
            using var reader = new StreamReader(stream);
            var json = reader.ReadToEnd();
            if (string.IsNullOrEmpty(json))
            {
                throw new InvalidDataException(Localizer.Localize("License data is empty"));
            }

            return json.Contains("PortableData", StringComparison.Ordinal)
                ? JsonConvert.DeserializeObject<PortableLicense>(json)!
                : JsonConvert.DeserializeObject<License>(json)!;
        }
    }
}
