/*
 * Extends control state with AND conditions that gate adding and removing items.
 */
using Evvovio.Core.Conditions;

namespace Evvovio.UI.Wpf.States;

public class CollectionControlState : ControlState
{
    public AndCondition CanAdd { get; } = new();

    public AndCondition CanRemove { get; } = new();
}
