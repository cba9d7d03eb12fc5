namespace Evvovio.License
{
    /// <summary>
    /// Validates the signature of a license.
    /// </summary>
    public interface ILicenseSignatureValidator
    {
        /// <summary>
        /// Determines whether the signature of the license is valid.
        /// </summary>
        bool IsValid(License license);
    }
}
