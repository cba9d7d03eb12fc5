namespace Evvovio.License
{
    /// <summary>
    /// Represents the result of a license validation.
    /// </summary>
    public class LicenseValidationResult
    {
        /// <summary>
        /// Gets or sets the validation status.
        /// </summary>
        public LicenseStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        public string Text { get; set; }
    }
}
