using Evvovio.Core.Configuration;

namespace SeldaRen
{
    /// <summary>
    /// Die Einstellungen des Servers (Pfade in den Settings-Dateien, gelesen mit
    /// <see cref="ConfigurationExtensions.GetValue{T}(Microsoft.Extensions.Configuration.IConfiguration, System.Enum)"/>).
    /// </summary>
    public enum ServerConfiguration
    {
        /// <summary>Prüfung der Signaturen von Plug-ins (<see cref="Evvovio.Signature.SignatureOption"/>).</summary>
        [Configuration("Security\\PluginSignatureOptions")]
        SecurityPluginSignatureOptions,

        /// <summary>Laufwerk, das auf <see cref="DriveMappingTargetDrive"/> abgebildet wird.</summary>
        [Configuration("DriveMapping\\OriginalDrive", DefaultValue = "")]
        DriveMappingOriginalDrive,

        /// <summary>Ziel der Laufwerksabbildung.</summary>
        [Configuration("DriveMapping\\TargetDrive", DefaultValue = "")]
        DriveMappingTargetDrive,

        /// <summary>Pfad der Evvovio.ini.</summary>
        [Configuration("EvvovioData\\Ini", DefaultValue = "")]
        EvvovioDataIni,

        /// <summary>Pfad der Features.xml.</summary>
        [Configuration("EvvovioData\\FeaturesPath", DefaultValue = "")]
        EvvovioDataFeaturesPath,

        /// <summary>Der Server läuft im lokalen Modus (von SeldaRen.Bootstrap gestartet).</summary>
        [Configuration("LocalMode\\IsLocalMode")]
        IsLocalMode,

        /// <summary>Anfragen über HTTP werden auf HTTPS umgeleitet.</summary>
        [Configuration("Connection\\EnforceHTTPS")]
        EnforceHttps,

        /// <summary>Ungültige Zertifikate werden vom HttpClient akzeptiert.</summary>
        [Configuration("Connection\\AllowInvalidCertificates")]
        AllowInvalidCertificates,

        /// <summary>Die Endpunkte von Kestrel.</summary>
        [Configuration("Kestrel\\Endpoints")]
        KestrelEndpoints,

        /// <summary>Rechteverwaltung an/aus; fehlt der Wert, entscheidet die Datenbank.</summary>
        [Configuration("Security\\IsSecurityEnabled")]
        IsSecurityEnabled,

        /// <summary>Die Rechte aller Benutzer werden geladen.</summary>
        [Configuration("Security\\LoadAllUsers")]
        SecurityLoadAllUsers,

        /// <summary>Die Leserechte werden geladen.</summary>
        [Configuration("Security\\LoadReadRights")]
        SecurityLoadReadRights,

        /// <summary>Intervall, in dem die Rechte verworfen werden.</summary>
        [Configuration("Security\\InvalidationIntervalInMinutes")]
        SecurityInvalidationIntervalInMinutes,

        /// <summary>Kanzlei für die Rechte, wenn keine Lizenz geladen ist.</summary>
        [Configuration("Security\\Kanzlei", DefaultValue = "")]
        SecurityKanzlei,

        /// <summary>Die Client-Ids des Token-Endpunkts (Liste).</summary>
        [Configuration("Authentication\\ClientId")]
        ClientId,

        /// <summary>Das gemeinsame Client-Secret.</summary>
        [Configuration("Authentication\\ClientSecret")]
        ClientSecret,

        /// <summary>Aussteller (und Empfänger) der Tokens.</summary>
        [Configuration("Authentication\\JwtIssuer")]
        JwtIssuer,

        /// <summary>Lebensdauer eines Access-Tokens in Minuten.</summary>
        [Configuration("Authentication\\AccessTokenLifetimeInMinutes")]
        AuthenticationAccessTokenLifetimeInMinutes,

        /// <summary>Lebensdauer eines Refresh-Tokens in Stunden.</summary>
        [Configuration("Authentication\\RefreshTokenLifetimeInHours")]
        AuthenticationRefreshTokenLifetimeInHours,

        /// <summary>Mindestversion des Servers; darunter startet er im Wartungsmodus.</summary>
        [Configuration("Maintenance\\MinServerVersion", DefaultValue = "0.0")]
        MaintenanceMinServerVersion,
    }
}
