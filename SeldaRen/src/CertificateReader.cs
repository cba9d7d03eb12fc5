/*
 * Resolves one X509 certificate from the thumbprint, store name and optional store location in a
 * configuration, which must be assigned to Config first. The thumbprint, store, configured
 * location and the certificate are each read lazily on first access and then cached for the
 * process lifetime. The certificate search runs inside the lazy factory. Once that factory has
 * produced a certificate, Location switches from the configured value to the location where the
 * certificate was found.
 */
using Evvovio.Core.Localization;

namespace SeldaRen
{
  using System;
  using System.Security.Cryptography.X509Certificates;
  using Configuration;
  using Core;
  using Core.Configuration;
  using Core.Logging;
  using Localization;
  using Microsoft.Extensions.Configuration;
  using Serilog;

  /// <summary>
  ///   Verantwortlich für die Interpretation der Zertifikatskonfiguration.
  /// </summary>
  internal static class CertificateReader
  {
    private static readonly ILocalizationService Localizer = Localization.Localizer.Instance;
    private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();
    private static StoreLocation? location;
    private static IConfiguration config;

    /// <summary>
    /// Each lazy reads Config on first use, so touching any of these before Config is set fails
    /// with the InvalidOperationException from the Config getter.
    /// </summary>
    private static readonly Lazy<string> BackingThumbPrint = new(() => Config.GetValue<string>(CertificateConfigurationField.Certificate));
    private static readonly Lazy<string> BackingStore = new(() => Config.GetValue<string>(CertificateConfigurationField.Store));
    /// <summary>
    /// A missing Location key yields the enum's zero value rather than null, and ReadCertificate
    /// treats that value as no override.
    /// </summary>
    private static readonly Lazy<StoreLocation?> BackingLocation = new(() => Config.GetValue<StoreLocation>(CertificateConfigurationField.Location));
    /// <summary>
    /// With the default Lazy mode, an exception from ReadCertificate is cached, so every later
    /// access to Certificate rethrows it.
    /// </summary>
    private static readonly Lazy<X509Certificate2> BackingCertificate = new(ReadCertificate);
    public static IConfiguration Config
    {
      get => config ?? throw new InvalidOperationException(Localizer.Localize("Die statische Property {0} braucht eine Zuweisung.", nameof(Config)));
      set
      {
        // Only the first non-null assignment takes effect; later assignments, including null, are
        // silently ignored.
        if (value is not null && config is null)
          config = value;
      }
    }

    /// <summary>
    ///   Gibt das gelesene Zertifikat zurück.
    /// </summary>
    public static X509Certificate2 Certificate => BackingCertificate.Value;

    /// <summary>
    ///   Gibt den Namen des Zertifikat-Stores des gelesenen Zertifikates zurück.
    /// </summary>
    public static string Store => BackingStore.Value;

    /// <summary>
    ///   Gibt den Speicherort des gelesenen Zertifikats zurück. Kann <see langword="null" /> sein.
    /// </summary>
    public static StoreLocation? Location
    {
      // Before the certificate exists, while it is being read, or when it resolved to null, this
      // reports the configured value; afterwards it reports the field filled during
      // ReadCertificate.
      get => !BackingCertificate.IsValueCreated || BackingCertificate.Value is null
        ? BackingLocation.Value
        : location;
      private set => location = value;
    }

    /// <summary>
    ///   Gibt den konfigurierten Fingerabdruck des Zertifikates zurück.
    /// </summary>
    private static string ThumbPrint => BackingThumbPrint.Value;

    private static X509Certificate2 ReadCertificate()
    {
      try
      {
        // An empty or missing thumbprint is not an error: Certificate simply becomes null.
        if (string.IsNullOrEmpty(ThumbPrint))
        {
          Log.Information("Development Zertifikate kommen zum Einsatz, falls vorhanden.");
          return null;
        }

        // Any configured location other than the zero value limits the search to that one location
        // and skips the CurrentUser-then-LocalMachine fallback.
        if (Location != default(StoreLocation))
        {
          Log.Debug("Das Default Verhalten zum Lokalisieren des Zertifikates wurde überschrieben.");
          if (TryFindCertificate(ThumbPrint, Store, Location!.Value, out var certificate))
          {
            Log.Information("Verwendetes Zertifikat {0} (Fingerabdruck) | {1} (Store) | {2} (Location)", certificate.Thumbprint, Store, Location);
            return certificate;
          }

          Log.Fatal("Kein Zertifikat zum folgenden Fingerabdruck gefunden: {0} | Store: {1} | Location: {2}", ThumbPrint, Store, Location);
          throw new InvalidOperationException(Localizer.Localize("Das Zertifikat ({0}) konnte nicht am folgenden Speicherort gefunden werden: {1}(Store)| {2}(Location)", ThumbPrint, Store, Location));
        }

        // CurrentUser is searched before LocalMachine, so when both hold the thumbprint the
        // CurrentUser copy wins.
        if (TryFindCertificate(ThumbPrint, Store, StoreLocation.CurrentUser, out var currentUserCertificate))
        {
          Log.Information("Verwendetes Zertifikat {0} (Fingerabdruck) | {1} (Store) | {2} (Location)", currentUserCertificate.Thumbprint, Store, StoreLocation.CurrentUser);
          Location = StoreLocation.CurrentUser;
          return currentUserCertificate;
        }

        if (TryFindCertificate(ThumbPrint, Store, StoreLocation.LocalMachine, out var localMachineCertificate))
        {
          Log.Information("Verwendetes Zertifikat {0} (Fingerabdruck) | {1} (Store) | {2} (Location)", localMachineCertificate.Thumbprint, Store, StoreLocation.LocalMachine);
          Location = StoreLocation.LocalMachine;
          return localMachineCertificate;
        }

        Log.Fatal("Das Zertifikat {0} (Fingerabdruck) konnte nicht gefunden werden.", ThumbPrint);
        throw new InvalidOperationException(Localizer.Localize("Das Zertifikat ({0}) konnte mit dem Auflösungsprozess nicht gefunden werden. Überprüfen Sie, ob das Zertifikat existiert.", ThumbPrint));
      }
      finally
      {
        // Runs on every exit path, including the throws, so the backing field, unless already set,
        // holds whatever Location reports at that moment.
        location ??= Location;
      }
    }

    private static bool TryFindCertificate(string thumbPrint, string certStore, StoreLocation certLocation, out X509Certificate2 foundCertificate)
    {
      // With OpenExistingOnly, Open throws instead of creating the store when the named store does
      // not exist.
      using var store = new X509Store(certStore, certLocation);
      store.Open(OpenFlags.OpenExistingOnly);
      // With validOnly false, expired or untrusted certificates match too; when several match, the
      // first one is taken.
      var certificates = store.Certificates.Find(X509FindType.FindByThumbprint, thumbPrint, validOnly: false);
      if (certificates.Count == 0)
      {
        foundCertificate = null;
        return false;
      }

      foundCertificate = certificates[0];
      return true;
    }
  }
}
