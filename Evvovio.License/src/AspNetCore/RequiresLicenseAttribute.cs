namespace Evvovio.License.AspNetCore
{
    using System;

    /// <summary>
    /// Marks a controller or action that is served only with a license (see <see cref="LicenseMiddleware"/>).
    /// The given code names no such attribute, only the option
    /// <see cref="LicenseMiddlewareOptions.NeedsLicenseForControllersWithoutAttribute"/>; the name is
    /// taken from there (<c>Attributes.LicenseModuleAttribute</c> marks license modules, not controllers).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class RequiresLicenseAttribute : Attribute
    {
    }
}
