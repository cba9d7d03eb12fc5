namespace Evvovio.Security.Model;

/// <summary>
/// An action right is simply the right to execute something. Depending on the assignment
/// and the organizational unit, the right can be assigned globally, for a certain group of
/// people or for an individual. An action right is bound to an organizational unit (or
/// null if it is globally defined). Therefore an action right applies to actions
/// directly linked to the organizational unit.
/// </summary>
public record ActionRight : RightBase
{
    /// <summary>
    /// The id, that identifies this action.
    /// </summary>
    public int Id { get; set; }
}
