namespace Evvovio.License
{
    /// <summary>
    /// The license server: holds the license and hands out floating and workstation licenses.
    /// </summary>
    public interface ILicenseServerService : ILicenseServiceBase
    {
        /// <summary>
        /// Initializes the service with a license.
        /// </summary>
        /// <param name="license">The last valid license.</param>
        void Init(License license);

        /// <summary>
        /// Acquires a floating license of a module for a session.
        /// </summary>
        LicenseAcquirationResult AcquireFloatingLicense(int moduleId, string sessionId, string localKey = null);

        /// <summary>
        /// Acquires a workstation license of a module for a terminal.
        /// </summary>
        LicenseAcquirationResult AcquireWorkstationLicense(int moduleId, int terminalNumber, string localKey, bool force);

        /// <summary>
        /// Releases the floating license of a module held by a session.
        /// </summary>
        void ReleaseFloatingModule(int moduleId, string sessionId);

        /// <summary>
        /// Releases all floating licenses held by a session.
        /// </summary>
        void ReleaseAllFloatingModules(string sessionId);

        /// <summary>
        /// Determines whether the session or terminal holds a license of the module.
        /// </summary>
        bool HasModuleAcquired(int moduleId, string sessionId, int terminalNumber, string localKey);

        /// <summary>
        /// Keeps the session alive.
        /// </summary>
        void KeepAlive(string sessionId);
    }
}
