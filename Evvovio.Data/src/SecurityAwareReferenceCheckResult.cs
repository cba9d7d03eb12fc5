namespace Evvovio.Data;

/// <summary>
/// Where a query uses a security-aware reference.
/// </summary>
[Flags]
public enum SecurityAwareReferenceCheckResult
{
    None = 0,
    Include = 1,
    Select = 2,
}
