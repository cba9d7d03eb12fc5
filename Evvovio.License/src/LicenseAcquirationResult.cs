namespace Evvovio.License
{
    /// <summary>
    /// The result of acquiring a module license.
    /// </summary>
    public enum LicenseAcquirationResult
    {
        /// <summary>
        /// The license was acquired.
        /// </summary>
        Ok,

        /// <summary>
        /// No license is present.
        /// </summary>
        NoLicense,

        /// <summary>
        /// No floating license is left.
        /// </summary>
        NoRemainingFloatingLicenses,

        /// <summary>
        /// No workstation license is left.
        /// </summary>
        NoRemainingWorkstationLicenses,

        /// <summary>
        /// The terminal may not use the module.
        /// </summary>
        TerminalNotAllowed,

        /// <summary>
        /// The local key does not match the portable license.
        /// </summary>
        InvalidLocalKey,

        /// <summary>
        /// The workstation of the terminal changes once more than the warning limit allows.
        /// </summary>
        TerminalChangeWarning,

        /// <summary>
        /// The workstation of the terminal has changed too often.
        /// </summary>
        TerminalChangeCountExeeded
    }
}
