/*
 * Log levels in rising detail; CLog compares LogLevel against them with >=.
 */
namespace Evvovio.AdvoAll.Library
{
    public enum enLogLevel
    {
        Error = 0,
        Info,
        Debug
    }
}
