/*
 * Implements the license server connector over HTTP using relative URIs, which resolve against the
 * HttpClient's BaseAddress. Every call except KeepAlive blocks the caller by running the async
 * request on the thread pool and waiting on it, so failures arrive wrapped in AggregateException.
 * The read and acquire calls check the status with EnsureSuccessStatusCodeAndReadError. They read
 * JSON bodies with Newtonsoft.Json, except acquisitions, whose plain-text body is parsed as an
 * enum.
 */
using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Text;

namespace Evvovio.License
{
    public class LicenseServerHttpConnector : ILicenseServerConnector
    {
        private static readonly ILocalizationService Localizer = Evvovio.License.Localizer.Instance;

        private readonly HttpClient httpClient;

        public LicenseServerHttpConnector(HttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        public LicenseAcquirationResult AcquireWorkstationLicense(int moduleId, bool force)
        {
            // bool formats as True or False. For example, moduleId 3 without force posts to
            // license/AcquireWorkstationLicense?moduleId=3&force=False.
            return this.AcquireLicense($"license/AcquireWorkstationLicense?moduleId={moduleId}&force={force}");
        }

        public LicenseAcquirationResult AcquireFloatingLicense(int moduleId)
        {
            return AcquireLicense($"license/AcquireFloatingLicense?moduleId={moduleId}");
        }

        public void ReleaseAllFloatingModules()
        {
            // The response is not examined; only a failure to send surfaces, through Wait.
            Task.Run(async () => await httpClient.PostAsync(new Uri("license/releaseallfloatingmodules", UriKind.Relative), null).ConfigureAwait(false)).Wait();
        }

        public void ReleaseFloatingModule(int moduleId)
        {
            Task.Run(async () => await httpClient.PostAsync(new Uri($"license/releasefloatingmodule?moduleId={moduleId}", UriKind.Relative), null).ConfigureAwait(false)).Wait();
        }

        public License GetLicense()
        {
            return Task.Run(async () =>
                    {
                        var response = await httpClient.GetAsync(new Uri("license/getlicense", UriKind.Relative)).ConfigureAwait(false);
                        response.EnsureSuccessStatusCodeAndReadError();
                        // The body is always deserialized as License, never as PortableLicense.
                        return JsonConvert.DeserializeObject<License>(await response.Content.ReadAsStringAsync().ConfigureAwait(false))!;

                    }).Result;
        }

        public LicenseValidationResult ValidateLicense()
        {
            return Task.Run(async () =>
            {
                var response = await httpClient.GetAsync(new Uri("license/validate", UriKind.Relative)).ConfigureAwait(false);
                response.EnsureSuccessStatusCodeAndReadError();
                return JsonConvert.DeserializeObject<LicenseValidationResult>(await response.Content.ReadAsStringAsync().ConfigureAwait(false))!;
            }).Result;
        }

        public LicenseValidationResult ActivateLicense(License license)
        {
            return Task.Run(async () =>
                {
                    // The body is written with System.Text.Json rather than the Newtonsoft
                    // serializer used for responses.
                    var content = new StringContent(System.Text.Json.JsonSerializer.Serialize(license), Encoding.UTF8);
                    content.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                    var response = await httpClient.PostAsync(new Uri("license/activate", UriKind.Relative), content).ConfigureAwait(false);
                    response.EnsureSuccessStatusCodeAndReadError();
                    return JsonConvert.DeserializeObject<LicenseValidationResult>(await response.Content.ReadAsStringAsync().ConfigureAwait(false))!;
                }).Result;
        }

        /// <summary>
        /// Returns to the caller once the request has started; the caller does not wait for the
        /// reply.
        /// </summary>
        public async void KeepAlive()
        {
            var response = await httpClient.PostAsync(new Uri("license/keepalive", UriKind.Relative), null).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeAndReadError();
        }

        private LicenseAcquirationResult AcquireLicense(string url)
        {
            return Task.Run(async () =>
            {
                var response = await httpClient.PostAsync(new Uri(url, UriKind.Relative), null).ConfigureAwait(false);
                response.EnsureSuccessStatusCodeAndReadError();
                var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // Enum.TryParse accepts a member name or a number, case-sensitively; any other
                // body throws InvalidOperationException.
                if (!Enum.TryParse<LicenseAcquirationResult>(result, out LicenseAcquirationResult licenseAcquirationResult))
                {
                    throw new InvalidOperationException(Localizer.Localize("Could not read result"));
                }
                return licenseAcquirationResult;
            }).Result;
        }
    }
}
