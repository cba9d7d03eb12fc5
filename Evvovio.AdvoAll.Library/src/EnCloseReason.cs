/*
 * Enumerates three close reasons: user request, software update and session ending.
 */
namespace Evvovio.AdvoAll.Library
{
    public enum EnCloseReason
    {
        UserRequest, SoftwareUpdate, SessionEnding,
    }
}
