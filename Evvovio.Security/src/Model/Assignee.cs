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
    Global,

    /// <summary>
    /// The right is assigned to the current user (legacy rights); same level as <see cref="User"/>.
    /// </summary>
    CurrentUser = User,

    /// <summary>
    /// The right is assigned to everyone (legacy rights without a user); same level as <see cref="Group"/>.
    /// </summary>
    Everyone = Group,

    /// <summary>
    /// The right is a default for anybody; same level as <see cref="Global"/>.
    /// </summary>
    Anybody = Global
}
