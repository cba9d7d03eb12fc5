namespace Evvovio.Security.Model;

/// <summary>
/// The state of a right.
/// </summary>
public enum RightState
{
    /// <summary>
    /// The right is allowed.
    /// </summary>
    Allow,

    /// <summary>
    /// The right is denied.
    /// </summary>
    Deny
}
