using System.Reflection;

namespace Evvovio.Security.Model;

/// <summary>
/// A compiled right on a per field basis that provides simple value restrictions on
/// values that should be set in a field.
/// </summary>
public record CompiledFieldValueRight : CompiledRightBase
{
    /// <summary>
    /// The field that is checked on operations against data. Only if this field
    /// is matched against the defined value, the right applies.
    /// </summary>
    public PropertyInfo? Field { get; set; }

    /// <summary>
    /// The values that are allowed to be set. At least one value must be provided
    /// or the rule does not apply.
    /// </summary>
    public ISet<object> Values { get; }

    /// <summary>
    /// Creates a new empty <see cref="CompiledFieldValueRight"/>.
    /// </summary>
    public CompiledFieldValueRight()
    {
        // Created once here because Values has no setter, so it is never null. Default equality
        // applies: boxed 5 and another boxed 5 collapse, but int 5 and string "5" stay distinct.
        Values = new HashSet<object>();
    }
}
