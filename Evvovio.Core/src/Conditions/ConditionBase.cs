namespace Evvovio.Core.Conditions;

using System.ComponentModel;

/// <summary>
/// Represents a base class for implementing conditions.
/// </summary>
public abstract class ConditionBase : ICondition
{
    private ICondition notCondition;
    private bool state;

    /// <summary>
    /// Represents a base class for implementing conditions.
    /// </summary>
    /// <param name="description">The description of this condition.</param>
    protected ConditionBase(string description)
    {
        this.Description = description;
    }

    /// <inheritdoc />
    public event PropertyChangedEventHandler PropertyChanged;

    /// <inheritdoc />
    public bool State
    {
        get => this.state;
        protected set
        {
            // The event is raised only on an actual change, which stops redundant re-evaluation
            // cascades through combined conditions.
            if (this.state != value)
            {
                this.state = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ICondition.State)));
            }
        }
    }

    /// <summary>
    /// The negation is created once and reused, so repeated access to Not does not attach more
    /// handlers to this condition.
    /// </summary>
    public ICondition Not => this.notCondition ?? (this.notCondition = new NotCondition(this));

    /// <inheritdoc />
    public string Description { get; }
}
