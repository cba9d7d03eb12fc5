namespace Evvovio.License
{
    /// <summary>
    /// A license bound to one workstation, signed a second time over its portable data.
    /// </summary>
    public class PortableLicense : License
    {
        /// <summary>
        /// Gets or sets the portable data.
        /// </summary>
        public PortableData PortableData { get; set; } = new PortableData();

        /// <summary>
        /// Gets or sets the portable signature.
        /// </summary>
        public LicenseSignature PortableSignature { get; set; } = new LicenseSignature();
    }
}
