namespace Evvovio.Security.Model;

/// <summary>
/// A compiled right that provides actions on data objects of a certain type
/// that are checked against a condition (e.g. an organizational unit condition)
/// after deciding whether the rright applies for the object being checked.
/// </summary>
public record CompiledDataRight : CompiledRightBase
{
    /// <summary>
    /// The action associated with this right.
    /// </summary>
    public DataAction Action { get; set; }
}
