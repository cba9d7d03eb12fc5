using Evvovio.Core.Configuration;
using System.Security.Cryptography.X509Certificates;

namespace SeldaRen.Configuration
{
    /// <summary>
    /// Die Einstellungen des Zertifikats für HTTPS.
    /// </summary>
    public enum CertificateConfigurationField
    {
        /// <summary>Fingerabdruck des Zertifikats; leer: das Entwicklerzertifikat wird verwendet.</summary>
        [Configuration("Certificate\\Thumbprint", DefaultValue = "")]
        Certificate,

        /// <summary>Name des Zertifikatspeichers.</summary>
        [Configuration("Certificate\\Store", DefaultValue = "My")]
        Store,

        /// <summary>Ort des Zertifikatspeichers; fehlt er, werden CurrentUser und LocalMachine durchsucht.</summary>
        [Configuration("Certificate\\Location", DefaultValue = default(StoreLocation))]
        Location,
    }
}
