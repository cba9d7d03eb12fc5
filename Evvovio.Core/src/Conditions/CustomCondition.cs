namespace Evvovio.Core.Conditions;

/// <inheritdoc />
/// <summary>
/// Represents a custom condition with a state, which can be manipulated by the user.
/// </summary>
public class CustomCondition : ConditionBase
{
    /// <summary>
    /// Represents a custom condition with a state, which can be manipulated by the user.
    /// </summary>
    /// <param name="description">The description to use.</param>
    /// <param name="state">The initial state to use.</param>
    public CustomCondition(string description, bool state = false) : base(description)
    {
        // Assigning the initial state raises no event when it is false, because the base value
        // already starts as false.
        this.State = state;
    }

    /// <inheritdoc />
    public new bool State
    {
        get => base.State;
        // This exposes the protected base setter publicly. Because of the change check in the base
        // class, setting the same value raises no event.
        set => base.State = value;
    }
}
