namespace Evvovio.Security.Model;

/// <summary>
/// A class that contains all organizational units, that are allowed and denied
/// (in that order) for a certain right and the final state of the access check.
/// This class also provides a method to determine whether an organizational unit
/// is allowed or denied based on the previous courses.
/// </summary>
public class OrganizationalUnits
{
    /// <summary>
    /// Gets or sets a value indicating whether global operations are permitted.
    /// </summary>
    public bool AllowGlobal { get; set; }

    /// <summary>
    /// Determines whether the specific organizational unit id is allowed or denied. Denied always
    /// overrides allowed.
    /// </summary>
    /// <param name="organizationalUnitId">The organizational unit id to check.</param>
    /// <returns>True, if the right is extended to the given organizational unit; otherwise, false.</returns>
    public bool IsAllowed(object? organizationalUnitId)
    {
        // The deny check runs before AllowGlobal so an explicit deny wins even when global access
        // is allowed. Example: AllowGlobal true and Denied {5} gives IsAllowed(5) false,
        // IsAllowed(7) true.
        if (organizationalUnitId != null
            && DeniedOrganizationalUnits.Contains(organizationalUnitId))
        {
            return false;
        }

        if (AllowGlobal)
        {
            return true;
        }

        // A null id passes only through AllowGlobal. Lookups use object equality, so boxed int 5
        // does not match boxed long 5.
        return organizationalUnitId != null
               && AllowedOrganizationalUnits.Contains(organizationalUnitId);
    }

    /// <summary>
    /// All explicitly allowed organizational units. If <see cref="AllowGlobal"/> is true or if
    /// this list is not empty, global rules are allowed, otherwise at least the specific rights
    /// must match.
    /// </summary>
    public HashSet<object> AllowedOrganizationalUnits { get; } = new();

    /// <summary>
    /// All explicitly denied organizational units. These overwrite the allowed units and therefore
    /// disallowed the right in those organizational units.
    /// </summary>
    public HashSet<object> DeniedOrganizationalUnits { get; } = new();
}
