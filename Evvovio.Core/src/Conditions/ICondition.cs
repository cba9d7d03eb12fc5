namespace Evvovio.Core.Conditions;

using System.ComponentModel;

/// <summary>
/// Represents a condition whose state can change.
/// </summary>
public interface ICondition : INotifyPropertyChanged
{
    /// <summary>
    /// Gets if the condition is met.
    /// </summary>
    bool State { get; }

    /// <summary>
    /// Gets the negation of this condition.
    /// </summary>
    ICondition Not { get; }

    /// <summary>
    /// Gets the description of this condition.
    /// </summary>
    string Description { get; }
}
