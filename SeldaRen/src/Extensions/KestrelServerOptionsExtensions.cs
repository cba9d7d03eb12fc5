using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;

namespace SeldaRen.Extensions
{
    /// <summary>
    /// Erweiterungsmethoden zum Konfigurieren von Kestrel.
    /// </summary>
    public static class KestrelServerOptionsExtensions
    {
        /// <summary>
        /// Verwendet das konfigurierte Zertifikat für HTTPS; ist keins konfiguriert, bleibt das
        /// Entwicklerzertifikat im Einsatz.
        /// </summary>
        public static void HandleCertificate(this KestrelServerOptions options, IConfiguration configuration)
        {
            CertificateReader.Config = configuration;
            var certificate = CertificateReader.Certificate;
            if (certificate is not null)
            {
                options.ConfigureHttpsDefaults(https => https.ServerCertificate = certificate);
            }
        }
    }
}
