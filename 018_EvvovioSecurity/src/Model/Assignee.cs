namespace Evvovio.Security.Model;

/// <summary>
/// The quantity of how a certain right is assigned.
/// </summary>
public enum Assignee
{
    /// <summary>
    /// The right is directly assigned to a user. Wins all assignment levels.
    /// </summary>
    User,

    /// <summary>
    /// The right is assigned to a group of users. Wins the global assignment
    /// level but is overruled by the user assignment level.
    /// </summary>
    Group,

    /// <summary>
    /// The right is assigned to all users. Overruled by any other assignment level.
    /// </summary>
    Global
}
