namespace Evvovio.Security;

/// <summary>
/// Marks action method, which requires client right, for security command guarding.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class ActionRightAttribute : Attribute {
    /// <summary>
    /// The id is stored as given; no range or existence check happens here.
    /// </summary>
    public ActionRightAttribute(int actionId) {
        ActionId = actionId;
    }
    public int ActionId { get; }
}
