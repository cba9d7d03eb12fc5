namespace Evvovio.Security;

/// <summary>
/// Interface for a class that is capable of resolving the organizational unit
/// for a given object.
/// </summary>
public interface IOrganizationalUnitResolver
{
    /// <summary>
    /// Gets the organizational unit id of the given object.
    /// </summary>
    /// <param name="item">The object instance.</param>
    /// <returns>The (optional) organizational unit id of the given object.</returns>
    object? GetOrganizationalUnitId(object item);
}
