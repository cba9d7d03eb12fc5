/*
 * Answers the same three read-right questions as the database evaluator, but from the effective
 * rights that the security server service holds in memory. Each method fetches the user's
 * effective rights and works only on the entry for IAkt. If that entry is missing, each method
 * returns a fixed fallback. The constructor rejects a service that has not loaded read rights.
 */
using Evvovio.BusinessModel;
using Evvovio.Security.Model;
using System;
using System.Linq;

namespace Evvovio.Security.Legacy
{
    internal class InMemoryRightsEvaluator : IReadRightsEvaluator
    {
        private readonly ISecurityServerService securityServerService;

        public InMemoryRightsEvaluator(ISecurityServerService securityServerService)
        {
            this.securityServerService = securityServerService;
            // The constructor fails at once, so no method ever answers from rights that were never
            // read in.
            if (!this.securityServerService.ProvidesReadRights)
            {
                throw new InvalidOperationException($"{nameof(InMemoryRightsEvaluator)} kann nicht verwendet werden, da die LeseRechte nicht eingelesen wurden.");
            }
        }

        public AlleAktenStatus GetAlleAktenStatus(string benutzerKürzel)
        {
            var userRights = securityServerService.GetEffectiveRights(benutzerKürzel);

            if (userRights.RightsPerType.TryGetValue(typeof(IAkt), out var aktRights))
            {
                bool? sachbearbeiter = null;
                bool? gruppe = null;

                var readRights = aktRights.DataRights
                    .Where(x =>
                    x.Action.HasFlag(DataAction.Read));

                foreach (var item in readRights)
                {
                    // Only entries without an organizational unit count toward the general
                    // all-files status. Unit-bound entries, such as the standard-files unit, are
                    // skipped.
                    if (item.OrganizationalUnitId != null)
                    {
                        continue;
                    }

                    if (item.AssignedTo == Assignee.User)
                    {
                        switch (item.State)
                        {
                            case RightState.Allow:
                                // ??= never overwrites an earlier deny, so a deny wins regardless
                                // of order; for example, Allow, Deny, Allow ends as false.
                                sachbearbeiter ??= true;
                                break;
                            case RightState.Deny:
                                sachbearbeiter = false;
                                break;
                        }
                    }
                    else
                    {
                        switch (item.State)
                        {
                            case RightState.Allow:
                                // Every entry not assigned to the user is treated as a group
                                // entry, with the same deny-wins rule.
                                gruppe ??= true;
                                break;
                            case RightState.Deny:
                                gruppe = false;
                                break;
                        }
                    }
                }

                // User entries take precedence over group entries; for example, a user Allow plus
                // a group Deny gives ErlaubtBenutzer.
                if (sachbearbeiter != null)
                {
                    return sachbearbeiter.Value ? AlleAktenStatus.ErlaubtBenutzer : AlleAktenStatus.VerweigertBenutzer;
                }
                else if (gruppe != null)
                {
                    return gruppe.Value ? AlleAktenStatus.ErlaubtGruppe : AlleAktenStatus.VerweigertGruppe;
                }

                return AlleAktenStatus.NichtGesetzt;
            }

            // Having no IAkt rights at all is reported as a group denial, not as NichtGesetzt.
            return AlleAktenStatus.VerweigertGruppe;
        }

        public bool IsAnyDenied(string benutzerKürzel, bool checkGruppen)
        {
            var userRights = securityServerService.GetEffectiveRights(benutzerKürzel);

            if (userRights.RightsPerType.TryGetValue(typeof(IAkt), out var aktRights))
            {
                var denys = aktRights.DataRights
                    .Where(x =>
                    x.Action.HasFlag(DataAction.Read) &&
                    x.State == RightState.Deny);

                if (!checkGruppen)
                {
                    // Without the group check, only denies assigned directly to the user count.
                    denys = denys.Where(x => x.AssignedTo == Assignee.User);
                }

                return denys.Any();
            }
            else
            {
                // A user with no IAkt rights is treated as having a denial.
                return true;
            }
        }

        public bool IsStandardAktenGruppeAllowed(string benutzerKürzel, AlleAktenStatus status)
        {
            var userRights = securityServerService.GetEffectiveRights(benutzerKürzel);

            if (userRights.RightsPerType.TryGetValue(typeof(IAkt), out var aktRights))
            {
                // object.Equals compares by value, so a boxed Guid equal to StandardAktenGuid
                // matches.
                var standardAktenRights = aktRights.DataRights
                    .Where(x =>
                    x.Action.HasFlag(DataAction.Read) &&
                    object.Equals(x.OrganizationalUnitId, EvvovioRightsProvider.StandardAktenGuid));

                switch (status)
                {
                    // When the user allows all files, only a user-level deny on the standard-files
                    // unit blocks it.
                    case AlleAktenStatus.ErlaubtBenutzer:
                        return !standardAktenRights.Any(x => x.State == RightState.Deny && x.AssignedTo == Assignee.User);
                    // When a group allows all files, any deny on the unit blocks it, whether user
                    // or group.
                    case AlleAktenStatus.ErlaubtGruppe:
                        return !standardAktenRights.Any(x => x.State == RightState.Deny);
                    // When a group denies all files, only an explicit user-level allow on the unit
                    // grants access.
                    case AlleAktenStatus.VerweigertGruppe:
                        return standardAktenRights.Any(x => x.State == RightState.Allow && x.AssignedTo == Assignee.User);
                    case AlleAktenStatus.NichtGesetzt:
                        // With no all-files decision, the unit's own entries decide, and only a
                        // result of Allowed counts.
                        return standardAktenRights.EvaluateState() == RightsCollectionState.Allowed;
                    default:
                        return false;
                }
            }
            else
            {
                // Without IAkt rights, the standard files are not allowed.
                return false;
            }
        }
    }
}
