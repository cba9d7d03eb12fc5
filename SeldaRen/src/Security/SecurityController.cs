using Evvovio.Security;
using Microsoft.AspNetCore.Mvc;

namespace SeldaRen.Security;

/// <summary>
/// Answers the routes of <see cref="HttpClientRightsProvider"/>, so a <see cref="SecurityClientService"/>
/// gets the rights of the calling user from the server's <see cref="ISecurityServerService"/>.
/// </summary>
[ApiController]
[Route("security")]
public class SecurityController : ControllerBase
{
    private readonly ISecurityServerService securityService;
    private readonly IUserResolver userResolver;

    public SecurityController(ISecurityServerService securityService, IUserResolver userResolver)
    {
        this.securityService = securityService;
        this.userResolver = userResolver;
    }

    /// <summary>
    /// The raw rights of the calling user; while security is off none, written as JSON null (not
    /// as an empty answer), which the client reads as security switched off.
    /// </summary>
    [HttpGet("userrights")]
    public JsonResult GetUserRights() => new(securityService.GetRawRights(userResolver.GetUserId(User)));

    /// <summary>
    /// Drops the cached rights of all users.
    /// </summary>
    [HttpPost("InvalidateRights")]
    public void InvalidateRights() => securityService.Invalidate();

    /// <summary>
    /// Drops the cached rights of the calling user.
    /// </summary>
    [HttpPost("InvalidateMyRights")]
    public void InvalidateMyRights() => securityService.Invalidate(userResolver.GetUserId(User));
}
