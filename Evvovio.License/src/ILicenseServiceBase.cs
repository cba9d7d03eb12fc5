namespace Evvovio.License
{
    using System;

    /// <summary>
    /// Common members of the license client and server services.
    /// </summary>
    public interface ILicenseServiceBase
    {
        /// <summary>
        /// Occurs when the current license has changed.
        /// </summary>
        event EventHandler CurrentLicenseChanged;

        /// <summary>
        /// Gets the current license.
        /// </summary>
        License CurrentLicense { get; }

        /// <summary>
        /// Validates the current license.
        /// </summary>
        /// <returns>The result of the validation.</returns>
        LicenseValidationResult ValidateLicense();

        /// <summary>
        /// Activates a new license.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <returns>The result of the validation.</returns>
        LicenseValidationResult ActivateLicense(License license);
    }
}
