namespace Evvovio.License
{
    /// <summary>
    /// Connects a license client to the license server.
    /// </summary>
    public interface ILicenseServerConnector
    {
        /// <summary>
        /// Acquires a workstation license of a module.
        /// </summary>
        LicenseAcquirationResult AcquireWorkstationLicense(int moduleId, bool force);

        /// <summary>
        /// Acquires a floating license of a module.
        /// </summary>
        LicenseAcquirationResult AcquireFloatingLicense(int moduleId);

        /// <summary>
        /// Releases all floating licenses.
        /// </summary>
        void ReleaseAllFloatingModules();

        /// <summary>
        /// Releases the floating license of a module.
        /// </summary>
        void ReleaseFloatingModule(int moduleId);

        /// <summary>
        /// Gets the license of the server.
        /// </summary>
        License GetLicense();

        /// <summary>
        /// Validates the license of the server.
        /// </summary>
        LicenseValidationResult ValidateLicense();

        /// <summary>
        /// Activates a new license on the server.
        /// </summary>
        LicenseValidationResult ActivateLicense(License license);

        /// <summary>
        /// Keeps the session alive.
        /// </summary>
        void KeepAlive();
    }
}
