namespace Evvovio.License.AspNetCore
{
    /// <summary>
    /// Options of the <see cref="LicenseMiddleware"/>.
    /// </summary>
    public class LicenseMiddlewareOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether controllers without a
        /// <see cref="RequiresLicenseAttribute"/> need a license, too.
        /// </summary>
        public bool NeedsLicenseForControllersWithoutAttribute { get; set; } = true;
    }
}
