namespace Evvovio.License.AspNetCore
{
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc.Controllers;

    /// <summary>
    /// Serves a controller that needs a license only while the license server holds a valid (or
    /// temporary) license; otherwise the request is answered with 403 and the validation text.
    /// Needs the endpoint, so it is added after routing.
    /// </summary>
    public class LicenseMiddleware
    {
        private readonly RequestDelegate next;
        private readonly LicenseMiddlewareOptions options;
        private readonly ILicenseServerService licenseService;

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseMiddleware"/> class.
        /// </summary>
        public LicenseMiddleware(RequestDelegate next, LicenseMiddlewareOptions options, ILicenseServerService licenseService)
        {
            this.next = next;
            this.options = options;
            this.licenseService = licenseService;
        }

        /// <summary>
        /// Handles the request.
        /// </summary>
        public async Task InvokeAsync(HttpContext context)
        {
            var endpoint = context.GetEndpoint();
            if (endpoint?.Metadata.GetMetadata<ControllerActionDescriptor>() != null
                && (endpoint.Metadata.GetMetadata<RequiresLicenseAttribute>() != null || this.options.NeedsLicenseForControllersWithoutAttribute))
            {
                var result = this.licenseService.ValidateLicense();

                // A temporary license is reported with the reason it was activated for.
                if (result.Status != LicenseStatus.IsValid
                    && result.Status != LicenseStatus.InvalidTimestamp
                    && result.Status != LicenseStatus.CustomerCodeChanged)
                {
                    context.Response.StatusCode = StatusCodes.Status403Forbidden;
                    await context.Response.WriteAsJsonAsync(result).ConfigureAwait(false);
                    return;
                }
            }

            await this.next(context).ConfigureAwait(false);
        }
    }
}
