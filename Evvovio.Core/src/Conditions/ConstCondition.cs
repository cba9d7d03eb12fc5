namespace Evvovio.Core.Conditions;

using Evvovio.Core.Localization;
using System.ComponentModel;

/// <inheritdoc />
/// <summary>
/// A condition instance which always returns a fixed state.
/// </summary>
public class ConstCondition : ICondition
{
    private static readonly ILocalizationService Localizer = Core.Localizer.Instance;

    /// <summary>
    /// Represents a condition, which always returns a 'true' state.
    /// </summary>
    public static readonly ICondition TrueCondition;

    /// <summary>
    /// Represents a condition, which always returns a 'false' state.
    /// </summary>
    public static readonly ICondition FalseCondition;

    /// <summary>
    ///  Initializes the 'ConstCondition' class.
    /// </summary>
    static ConstCondition()
    {
        // Both instances must exist before they are linked to each other as negations, which is
        // why Not is assigned in this order.
        ConstCondition.TrueCondition = new ConstCondition(true);
        ConstCondition.FalseCondition = new ConstCondition(false);

        ((ConstCondition)ConstCondition.TrueCondition).Not = ConstCondition.FalseCondition;
        ((ConstCondition)ConstCondition.FalseCondition).Not = ConstCondition.TrueCondition;
    }

    /// <summary>
    /// Creates a new instance of a 'ConstCondition'. Instances are supplied via static properties.
    /// </summary>
    /// <param name="state">The state of the condition.</param>
    private ConstCondition(bool state)
    {
        // State never changes, so PropertyChanged is never raised.
        this.State = state;
        this.Description = state ? ConstCondition.Localizer.Localize("Konstant: Wahr") : ConstCondition.Localizer.Localize("Konstant: Falsch");
    }

    /// <inheritdoc />
    public event PropertyChangedEventHandler PropertyChanged;

    /// <inheritdoc />
    public bool State { get; }

    /// <inheritdoc />
    public ICondition Not { get; private set; }

    /// <inheritdoc />
    public string Description { get; }
}
