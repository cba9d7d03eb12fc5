namespace Evvovio.Security.Model;

/// <summary>
/// The base information for a compiled right that can be executed and provides a
/// boolean result based on a condition applied for it.
/// </summary>
public record CompiledRightBase : RightBase
{
    /// <summary>
    /// The condition that must be fulfilled when checking an object. The condition consumes
    /// an object as input, e.g. a product and check whether the condition for the object is
    /// true or false, e.g.:
    /// <code>
    /// (Product p) => p.Category == “Foo”
    /// </code>
    /// </summary>
    public Func<object, bool>? Condition { get; set; }
}
