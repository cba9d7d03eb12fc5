namespace Evvovio.License.AspNetCore
{
    using System;

    /// <summary>
    /// Marks a controller or action that is served only with a license (see <see cref="LicenseMiddleware"/>).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class RequiresLicenseAttribute : Attribute
    {
    }
}
