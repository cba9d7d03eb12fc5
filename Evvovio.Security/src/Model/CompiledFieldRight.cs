using System.Reflection;

namespace Evvovio.Security.Model;

/// <summary>
/// A compiled right on a per field basis that provides actions on data objects of a certain type
/// that are checked against a condition (e.g. an organizational unit condition)
/// after deciding whether the rright applies for the object being checked. Also
/// the field that is checked must match the condition defined for this right.
/// </summary>
public record CompiledFieldRight : CompiledRightBase
{
    /// <summary>
    /// The field that is checked on operations against data. Only if this field
    /// is matched against the 'Fields' list, the right applies.
    /// </summary>
    public PropertyInfo? Field { get; set; }

    /// <summary>
    /// The action associated with this right.
    /// </summary>
    public FieldAction Action { get; set; }
}
