/*
 * Folds compiled rights into one collection state. A deny assigned to the user wins at once. Any
 * other deny must be outweighed by an allow with a lower assignee value and either the same
 * condition or an unconditional deny. Only if that holds does any allow grant access.
 */
using Evvovio.Core;
using Evvovio.Security.Model;

namespace Evvovio.Security;

public static class CompiledDataRightExtensions {
    /// <summary>
    /// Evaluates allowance of multiple data rights.
    /// </summary>
    /// <param name="affectedRights">Rights to evaluate.</param>
    /// <returns>Calculated rights collection state.</returns>
    public static RightsCollectionState EvaluateState(this IEnumerable<CompiledRightBase> affectedRights) {
        ArgumentGuard.ThrowIfNull(affectedRights, nameof(affectedRights));

        var allowedRights = new HashSet<CompiledRightBase>();
        var deniedRights = new HashSet<CompiledRightBase>();
        foreach (var right in affectedRights) {
            // Rights in a state other than Allow or Deny fall through the switch, so input holding
            // only such rights yields NoRights.
            switch(right.State) {
                case RightState.Allow: {
                    allowedRights.Add(right);
                    break;
                }
                case RightState.Deny: {
                    if(right.AssignedTo == Assignee.User) {
                        return RightsCollectionState.Denied;
                    }
                    deniedRights.Add(right);
                    break;
                }
            }
        }

        if(allowedRights.Count == 0 && deniedRights.Count == 0) {
            return RightsCollectionState.NoRights;
        }

        foreach(var deniedRight in deniedRights) {
            // Example: a deny with condition C is overridden by an allow at a lower assignee value
            // with condition C, but not by one with no condition. A deny with no condition is
            // overridden by any lower allow.
            var overridingRight = allowedRights.Any(x => x.AssignedTo < deniedRight.AssignedTo && (x.Condition == deniedRight.Condition || deniedRight.Condition is null));
            if(!overridingRight) {
                return RightsCollectionState.Denied;
            }
        }

        if(allowedRights.Count > 0) {
            return RightsCollectionState.Allowed;
        }
        return RightsCollectionState.Denied;
    }
}
