/*
 * Connects a client to a license server object in the same process by forwarding each call to it.
 * A new GUID taken at construction identifies this connector's session for floating licenses,
 * keep-alive and releases. The local key is also computed once at construction and sent with
 * workstation requests.
 */
using Evvovio.Core;

namespace Evvovio.License
{
    public class LicenseServerInProcessConnector : ILicenseServerConnector
    {
        private readonly ILicenseServerService licenseServer;
        private readonly string sessionId;
        private readonly string localKey;

        public LicenseServerInProcessConnector(ILicenseServerService licenseServer, ILocalKeyCalculator keyCalculator)
        {
            ArgumentGuard.ThrowIfNull(licenseServer, nameof(licenseServer));
            ArgumentGuard.ThrowIfNull(keyCalculator, nameof(keyCalculator));

            this.licenseServer = licenseServer;
            // Each connector instance gets its own id, so two connectors in one process are
            // separate sessions to the server.
            this.sessionId = Guid.NewGuid().ToString();
            this.localKey = keyCalculator.GetLocalKey();
        }

        /// <summary>
        /// Sent with workstation requests. It defaults to 0 and is not taken from
        /// LicenseClientService.TerminalNumber.
        /// </summary>
        public int TerminalNumber { get; set; }

        public LicenseValidationResult ActivateLicense(License license)
        {
            return licenseServer.ActivateLicense(license);
        }

        public LicenseAcquirationResult AcquireFloatingLicense(int moduleId)
        {
            return licenseServer.AcquireFloatingLicense(moduleId, sessionId, null);
        }

        public LicenseAcquirationResult AcquireWorkstationLicense(int moduleId, bool force)
        {
            return licenseServer.AcquireWorkstationLicense(moduleId, TerminalNumber, localKey, force);
        }

        public License GetLicense()
        {
            return licenseServer.CurrentLicense;
        }

        public void KeepAlive()
        {
            licenseServer.KeepAlive(sessionId);
        }

        public void ReleaseAllFloatingModules()
        {
            licenseServer.ReleaseAllFloatingModules(sessionId);
        }

        public void ReleaseFloatingModule(int moduleId)
        {
            licenseServer.ReleaseFloatingModule(moduleId, sessionId);
        }

        public LicenseValidationResult ValidateLicense()
        {
            return licenseServer.ValidateLicense();
        }
    }
}
