namespace Evvovio.Security.Model;

/// <summary>
/// A right that provides certain action on fields of objects of a certain type. The right
/// may also contain a condition that must be fulfilled to allow the operation.
/// Such condition may e.g. refer to the user that wants to execute the action or
/// the enclosing organizational unit of the data object. Also
/// the field that is checked must match the name defined for this right.
/// </summary>
public record FieldValueRight : RightBase
{
    /// <summary>
    /// The type of data objects, to which this right applies.
    /// </summary>
    public string? Type { get; set; }


    /// <summary>
    /// The field that is checked on operations against data. Only if this field
    /// is matched against the defined values, the right applies.
    /// </summary>
    public string? FieldName { get; set; }

    /// <summary>
    /// A condition that must be fulfilled, when executing this right. If the condition is
    /// not fulfilled, the right does not apply. The condition is a validation script consuming 
    /// exactly one parameter called ‘item’ represeting the data object that belongs to the right.
    /// The condition ALSO consumes one parameter called ‘value’ representing the value, that
    /// is about to be filled into the data object. E.g.:
    /// <code>
    /// item.Category == “Foo”
    /// </code>
    /// </summary>
    public string? Condition { get; set; }

    /// <summary>
    /// The values that are allowed to be set. At least one value must be provided
    /// or the rule does not apply.
    /// </summary>
    public ISet<string> Values { get; set; }

    /// <summary>
    /// Creates a new empty <see cref="FieldValueRight"/>.
    /// </summary>
    public FieldValueRight()
    {
        // Starts empty, which means the rule does not apply until a value is added. Values has a
        // setter, so this set can be replaced later. The default string comparer is ordinal and
        // case-sensitive, so "Foo" and "foo" are two separate allowed values, and adding "Foo"
        // twice keeps one.
        Values = new HashSet<string>();
    }
}
