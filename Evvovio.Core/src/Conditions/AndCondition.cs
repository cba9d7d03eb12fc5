namespace Evvovio.Core.Conditions;

using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;
using System.Linq;

/// <inheritdoc />
/// <summary>
/// Represents a condition built from multiple underlying conditions combined with a logical 'AND'-operation.
/// </summary>
public class AndCondition : CombinedConditionBase
{
    private static readonly ILocalizationService Localizer = Core.Localizer.Instance;

    private readonly bool initialState;

    /// <summary>
    /// Creates a new instance of a 'AndCondition' that is met while no underlying conditions are provided.
    /// </summary>
    public AndCondition() : this(true)
    {
    }

    /// <summary>
    /// Creates a new instance of a 'AndCondition'.
    /// </summary>
    /// <param name="initialState">The initial state to use, if no underlying conditions are provided.</param>
    /// <param name="conditions">The underlying conditions.</param>
    public AndCondition(bool initialState, params ICondition[] conditions) : base(AndCondition.Localizer.Localize("Alle unterliegenden Bedingungen müssen erfüllt sein."))
    {
        ArgumentGuard.ThrowIfNull(conditions);

        this.initialState = initialState;
        // State is set before the conditions are added, so the value is defined even when the list
        // stays empty. Each add then re-evaluates it.
        this.State = initialState;

        this.Conditions.AddRange(conditions);
    }

    /// <summary>
    /// With no conditions the configured initial state is returned rather than the vacuous true
    /// that All would give.
    /// </summary>
    protected override bool EvaluateState() => this.Conditions.Count == 0 ? this.initialState : this.Conditions.All(x => x.State);
}
