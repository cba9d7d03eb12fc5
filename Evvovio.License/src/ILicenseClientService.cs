namespace Evvovio.License
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The client side of the license handling.
    /// </summary>
    public interface ILicenseClientService : ILicenseServiceBase
    {
        /// <summary>
        /// Occurs when the acquired modules have changed.
        /// </summary>
        event EventHandler AcquiredModulesChanged;

        /// <summary>
        /// Gets or sets the terminal number.
        /// </summary>
        int TerminalNumber { get; set; }

        /// <summary>
        /// Gets the acquired modules.
        /// </summary>
        IEnumerable<int> AcquiredModules { get; }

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
    }
}
