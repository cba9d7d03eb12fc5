/*
 * Holds a control's binding path and the condition sets for whether it is enabled, read-only and
 * visible.
 */
using Evvovio.Core.Conditions;

namespace Evvovio.UI.Wpf.States;

public class ControlState
{
    public string Path { get; init; }

    public AndCondition IsEnabled { get; } = new();

    public OrCondition IsReadonly { get; } = new(false);

    public AndCondition IsVisible { get; } = new();

    public bool IsTypeProperty { get; init; }
}
