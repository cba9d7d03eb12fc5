namespace Evvovio.Security.Model;

/// <summary>
/// A generic organizational unit that may be used to build and assign
/// rights.
/// </summary>
public class OrganizationalUnit
{
    /// <summary>
    /// Gets the unique ID of the organizational unit.
    /// </summary>
    public object? Id { get; set; }

    /// <summary>
    /// Gets the (user friendly) name of the organizational unit.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Gets a collection of child organizational units.
    /// </summary>
    public ICollection<OrganizationalUnit> Children { get; } =
        new List<OrganizationalUnit>();
}
