/*
 * Sets a CustomCondition's State for a scope and returns an IDisposable built from a setter for
 * the new value and a restorer for the value read at call time.
 */
using Evvovio.Core.Conditions;

namespace Evvovio.Core.Extensions;

public static class CustomConditionExtensions
{
    public static IDisposable TemporarilySetState(this CustomCondition customCondition, bool value)
    {
        ArgumentGuard.ThrowIfNull(customCondition, nameof(customCondition));

        bool oldValue = customCondition.State;
        return new TemporaryValueChange(
            () => customCondition.State =value,
            () => customCondition.State =oldValue);
    }
}
