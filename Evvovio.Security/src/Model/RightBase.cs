namespace Evvovio.Security.Model;

/// <summary>
/// The base information for a generic right that provides actions in client and server.
/// </summary>
public record RightBase
{
    /// <summary>
    /// The organizational unit, to which this right belongs. This can also point to
    /// the extension of the right in case the assignee is a group of users.
    /// </summary>
    public object? OrganizationalUnitId { get; set; }

    /// <summary>
    /// The state of a certain right (e.g. Allowed or Denied).
    /// </summary>
    public RightState State { get; set; }

    /// <summary>
    /// The degree of assignment quantity of this right. The rights can either be
    /// assigned to an individual user, to a group of users or globally (the role or
    /// right can then be used by all users). Please keep in mind that lower quantities
    /// of assignment may overwrite higher quantities, e.g. a user right overwrites
    /// a group right and a group right overwrites a global right.
    /// </summary>
    public Assignee AssignedTo { get; set; }
}
