namespace Evvovio.License
{
    /// <summary>
    /// The signature of a license.
    /// </summary>
    public class LicenseSignature
    {
        /// <summary>
        /// Gets or sets the signed hash (Base64).
        /// </summary>
        public string Hash { get; set; }
    }
}
