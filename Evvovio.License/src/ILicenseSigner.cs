namespace Evvovio.License
{
    using System.Threading.Tasks;

    /// <summary>
    /// Signs a license.
    /// </summary>
    public interface ILicenseSigner
    {
        /// <summary>
        /// Signs the license.
        /// </summary>
        Task SignLicenseAsync(License license);
    }
}
