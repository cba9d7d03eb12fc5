namespace Evvovio.License
{
    /// <summary>
    /// Contains information about the software license.
    /// </summary>
    public class License
    {
        /// <summary>
        /// Gets or sets the data of the license.
        /// </summary>
        public LicenseData Data { get; set; } = new LicenseData();

        /// <summary>
        /// Gets or sets the signature.
        /// </summary>
        public LicenseSignature Signature { get; set; } = new LicenseSignature();
    }
}
