namespace Evvovio.Security;

/// <summary>
/// Disables data right validation for the accompanying class.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
public sealed class HasNoDataRightsAttribute : Attribute {
    /// <summary>
    /// Force read-only access.
    /// </summary>
    public bool IsReadonly { get; set; }
}
