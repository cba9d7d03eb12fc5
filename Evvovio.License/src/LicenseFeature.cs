namespace Evvovio.License
{
    /// <summary>
    /// Represents a optional feature of a license.
    /// </summary>
    public class LicenseFeature
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        public int Id { get; set; }
    }
}
