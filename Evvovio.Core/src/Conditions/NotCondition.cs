namespace Evvovio.Core.Conditions;

using Evvovio.Core.Localization;
using System.ComponentModel;

/// <inheritdoc />
/// <summary>
/// Represents a conditional which reverses the state of the underlying condition.
/// </summary>
public class NotCondition : ICondition
{
    private static readonly ILocalizationService Localizer = Core.Localizer.Instance;

    /// <summary>
    /// Internal constructor.
    /// </summary>
    /// <param name="condition">The condition to wrap.</param>
    internal NotCondition(ICondition condition)
    {
        // Not returns the wrapped condition, so negating twice yields the original instance.
        this.Not = condition;

        this.Description = $"{NotCondition.Localizer.Localize("Nicht:")} {condition.Description}";
        // State is computed on demand, so every event from the source is forwarded as a State
        // change, whatever the property name.
        this.Not.PropertyChanged += this.Condition_PropertyChanged;
    }

    /// <inheritdoc />
    public event PropertyChangedEventHandler PropertyChanged;

    /// <inheritdoc />
    public bool State => !this.Not.State;

    /// <inheritdoc />
    public ICondition Not { get; }

    /// <inheritdoc />
    public string Description { get; }

    private void Condition_PropertyChanged(object sender, PropertyChangedEventArgs e) => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ICondition.State)));
}
