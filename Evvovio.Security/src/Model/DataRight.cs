namespace Evvovio.Security.Model;

/// <summary>
/// A right that provides certain action on objects of a certain type. The right
/// may also contain a condition that must be fulfilled to allow the operation.
/// Such condition may e.g. refer to the user that wants to execute the action or
/// the enclosing organizational unit of the data object.
/// </summary>
public record DataRight : RightBase
{
    /// <summary>
    /// The type of data objects, to which this right applies.
    /// </summary>
    public string? Type { get; set; }

    /// <summary>
    /// A condition that must be fulfilled, when executing this right. If the condition is
    /// not fulfilled, the right does not apply and no "Allow" or "Deny" states apply.
    /// The condition is a validation script consuming exactly one parameter called
    /// 'item' represeting the data object that belongs to the right. E.g.:
    /// <code>
    /// item.Category == “Foo”
    /// </code>
    /// </summary>
    public string? Condition { get; set; }

    /// <summary>
    /// The action associated with this right.
    /// </summary>
    public DataAction Action { get; set; }
}
