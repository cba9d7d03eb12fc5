/*
 * Holds the current license for the concrete license services and raises CurrentLicenseChanged
 * each time it is set.
 */
namespace Evvovio.License
{
    using System;

    /// <summary>
    /// Base class for a license service.
    /// </summary>
    public abstract class LicenseServiceBase : ILicenseServiceBase
    {
        private License currentLicense;

        /// <inheritdoc />
        public event EventHandler CurrentLicenseChanged;

        /// <inheritdoc />
        public abstract LicenseValidationResult ValidateLicense();

        /// <inheritdoc />
        public abstract LicenseValidationResult ActivateLicense(License license);

        /// <inheritdoc />
        public virtual License CurrentLicense
        {
            get => this.currentLicense;
            // Overriding setters call this one, so the event fires on every assignment, including
            // null and the same license again.
            protected set
            {
                this.currentLicense = value;
                this.CurrentLicenseChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
