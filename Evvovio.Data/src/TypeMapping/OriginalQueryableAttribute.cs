namespace Evvovio.Data.TypeMapping;

/// <summary>
/// Marks the queryable parameter of a query method that the <see cref="ExpressionRedirector"/>
/// runs at once against the original queryable of the store instead of keeping it in the tree.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter)]
public sealed class OriginalQueryableAttribute : Attribute
{
}
