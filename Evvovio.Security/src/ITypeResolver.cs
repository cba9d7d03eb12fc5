namespace Evvovio.Security;

/// <summary>
/// Interface for a class that resolves a type for a given object or name.
/// </summary>
public interface ITypeResolver
{
    /// <summary>
    /// Resolves the entity type for a given entity type name.
    /// </summary>
    /// <param name="typeName">The unique name of the type.</param>
    /// <returns>The resolved type.</returns>
    Type ResolveType(string typeName);

    /// <summary>
    /// Resolves the entity type for an entity instance.
    /// </summary>
    /// <param name="item">The item for which to resolve the type.</param>
    /// <returns>The resolved type.</returns>
    Type ResolveType(object item);
}
