using Evvovio.License;
using Evvovio.License.AspNetCore;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SeldaRen.Authorization.Claim;

namespace SeldaRen.License;

/// <summary>
/// Answers the routes of <see cref="LicenseServerHttpConnector"/> over the server's
/// <see cref="ILicenseServerService"/>. The floating seats of a client are grouped by its ASP.NET
/// Core session (the connector's HttpClient keeps the session cookie, and its keep-alive keeps the
/// session alive); the workstation seats by the terminal number claim of its token. Seats are
/// handed out only behind a valid licence (<see cref="RequiresLicenseAttribute"/>).
/// </summary>
[ApiController]
[Route("license")]
public class LicenseController : ControllerBase
{
    private readonly ILicenseServerService licenseService;

    public LicenseController(ILicenseServerService licenseService)
    {
        this.licenseService = licenseService;
    }

    private string SessionId
    {
        get
        {
            // A session that holds nothing gets no cookie, so the client would get a new one on
            // every request; the entry fixes it for this client.
            HttpContext.Session.SetString(nameof(LicenseController), string.Empty);
            return HttpContext.Session.Id;
        }
    }

    private int TerminalNumber => int.TryParse(User.FindFirst(TNrClaimProducer.ClaimType)?.Value, out var number) ? number : 0;

    /// <summary>
    /// The connector reads the enum name as plain text.
    /// </summary>
    [HttpPost("AcquireWorkstationLicense")]
    [RequiresLicense]
    public string AcquireWorkstationLicense(int moduleId, bool force)
        => licenseService.AcquireWorkstationLicense(moduleId, TerminalNumber, null, force).ToString();

    [HttpPost("AcquireFloatingLicense")]
    [RequiresLicense]
    public string AcquireFloatingLicense(int moduleId)
        => licenseService.AcquireFloatingLicense(moduleId, SessionId).ToString();

    [HttpPost("releaseallfloatingmodules")]
    public void ReleaseAllFloatingModules() => licenseService.ReleaseAllFloatingModules(SessionId);

    [HttpPost("releasefloatingmodule")]
    public void ReleaseFloatingModule(int moduleId) => licenseService.ReleaseFloatingModule(moduleId, SessionId);

    /// <summary>
    /// No content while the server holds no licence.
    /// </summary>
    [HttpGet("getlicense")]
    public IActionResult GetLicense() => Ok(licenseService.CurrentLicense);

    [HttpGet("validate")]
    public LicenseValidationResult Validate() => licenseService.ValidateLicense();

    [HttpPost("activate")]
    public LicenseValidationResult Activate(Evvovio.License.License license) => licenseService.ActivateLicense(license);

    [HttpPost("keepalive")]
    public void KeepAlive() => licenseService.KeepAlive(SessionId);
}
