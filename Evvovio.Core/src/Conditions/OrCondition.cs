namespace Evvovio.Core.Conditions;

using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;
using System.Linq;

/// <inheritdoc />
/// <summary>
/// Represents a condition built from multiple underlying conditions combined with a logical 'OR'-operation.
/// </summary>
public class OrCondition : CombinedConditionBase
{
    private static readonly ILocalizationService Localizer = Core.Localizer.Instance;

    private readonly bool initialState;

    /// <summary>
    /// Creates a new instance of a 'OrCondition'.
    /// </summary>
    /// <param name="initialState">The initial state to use, if no underlying conditions are provided.</param>
    /// <param name="conditions">The underlying conditions.</param>
    public OrCondition(bool initialState, params ICondition[] conditions) : base(OrCondition.Localizer.Localize("Mindestens eine der unterliegenden Bedingungen muss erfüllt sein."))
    {
        ArgumentGuard.ThrowIfNull(conditions);

        this.initialState = initialState;
        // State is set before the conditions are added so it is defined even when the list stays
        // empty.
        this.State = initialState;

        this.Conditions.AddRange(conditions);
    }

    /// <summary>
    /// With no conditions the configured initial state is returned rather than the vacuous false
    /// that Any would give.
    /// </summary>
    protected override bool EvaluateState() => this.Conditions.Count == 0 ? this.initialState : this.Conditions.Any(x => x.State);
}
