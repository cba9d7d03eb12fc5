namespace Evvovio.License
{
    /// <summary>
    /// The status of a license validation.
    /// </summary>
    public enum LicenseStatus
    {
        /// <summary>
        /// The license is valid.
        /// </summary>
        IsValid,

        /// <summary>
        /// No license is present.
        /// </summary>
        NoLicense,

        /// <summary>
        /// The signature of the license is invalid.
        /// </summary>
        InvalidSignature,

        /// <summary>
        /// The license has expired.
        /// </summary>
        Expired,

        /// <summary>
        /// The portable license has expired.
        /// </summary>
        PortableLicenseExpired,

        /// <summary>
        /// The license store was cleared.
        /// </summary>
        LicenseStoreCleared,

        /// <summary>
        /// The timestamp does not fit the system time.
        /// </summary>
        InvalidTimestamp,

        /// <summary>
        /// The customer code has changed.
        /// </summary>
        CustomerCodeChanged,

        /// <summary>
        /// The temporary license has expired.
        /// </summary>
        TemporaryLicenseExpired,

        /// <summary>
        /// The license is the current or an older one.
        /// </summary>
        OldLicense
    }
}
