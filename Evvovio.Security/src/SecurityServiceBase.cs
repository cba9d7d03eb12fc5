/*
 * Decides whether security allows an item, a field, a field value, an action or a visual element,
 * based on an effective rights set. BuildEffectiveRights turns a raw rights set into that set.
 * Action and visual rights are reduced to per-id organizational unit allowances, and data, field
 * and field value rights are grouped per resolved type. Condition strings are compiled into
 * predicates and cached on the instance. The Has* checks then filter those rights by action,
 * field, organizational unit and condition. When IsSecurityEnabled is false, every check returns
 * true.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Metadata.Attributes;
using Evvovio.Security.Model;
using JetBrains.Annotations;

namespace Evvovio.Security;

public abstract class SecurityServiceBase
{
    private readonly ITypeResolver typeResolver;
    /// <summary>
    /// Compiled condition predicates keyed by resolved type and condition text, shared by every
    /// BuildEffectiveRights call on this instance, so each distinct pair is compiled once.
    /// </summary>
    private readonly ConcurrentDictionary<(Type, string), Func<object, bool>> conditionCache = new();
    /// <summary>
    /// Per runtime type, the first interface property carrying OwnerAttribute, or null when there
    /// is none; null results are cached too.
    /// </summary>
    private readonly ConcurrentDictionary<Type, PropertyInfo> ownerCache = new();

    protected SecurityServiceBase(IOrganizationalUnitResolver organizationalUnitResolver, ITypeResolver typeResolver)
    {
        ArgumentGuard.ThrowIfNull(typeResolver, nameof(typeResolver));
        ArgumentGuard.ThrowIfNull(organizationalUnitResolver, nameof(organizationalUnitResolver));

        this.typeResolver = typeResolver;
        this.OrganizationalUnitResolver = organizationalUnitResolver;
        // Condition strings from the raw rights are later handed to this builder with System.Linq
        // as an import.
        this.PredicateBuilder = new PredicateBuilder { Imports = { "System.Linq" } };
    }

    public virtual bool IsSecurityEnabled { get; set; }

    public IPredicateBuilder PredicateBuilder { get; set; }

    protected IOrganizationalUnitResolver OrganizationalUnitResolver { get; }

    protected bool HasActionRight(int rightId, object? organizationalUnitId, EffectiveRightsSet effectiveRights)
    {
        ArgumentGuard.ThrowIfNull(effectiveRights, nameof(effectiveRights));

        // The id must be present among the effective action rights. GetAllowedRights only keeps
        // ids that are allowed globally or for at least one unit, so an id with only denies is
        // missing here and yields false.
        return
            !this.IsSecurityEnabled ||
            effectiveRights.ActionRights.TryGetValue(rightId, out var x) &&
            x.IsAllowed(organizationalUnitId);
    }

    protected bool HasVisualRight(string rightId, EffectiveRightsSet effectiveRights)
    {
        ArgumentGuard.ThrowIfNull(effectiveRights, nameof(effectiveRights));

        return
            !this.IsSecurityEnabled ||
            effectiveRights.VisualRights.TryGetValue(rightId, out var x) &&
            x.IsAllowed(null);
    }

    protected bool HasDataRight(object item, DataAction action, EffectiveRightsSet effectiveRights)
    {
        ArgumentGuard.ThrowIfNull(effectiveRights, nameof(effectiveRights));
        ArgumentGuard.ThrowIfNull(item, nameof(item));

        return !this.IsSecurityEnabled || this.HasDataRight(item, action, effectiveRights, out _);
    }

    protected bool HasFieldRight(object item, FieldAction action, string fieldName, EffectiveRightsSet effectiveRights)
    {
        ArgumentGuard.ThrowIfNull(item, nameof(item));
        ArgumentGuard.ThrowIfNull(effectiveRights, nameof(effectiveRights));

        if (!this.IsSecurityEnabled)
        {
            return true;
        }

        // A null rights result means the type attribute decided the data right, so field rights
        // are not consulted.
        if (!this.HasDataRight(item, action == FieldAction.Read ? DataAction.Read : DataAction.Update, effectiveRights, out var rights))
        {
            return false;
        }

        // Read is the gate for reading a field and Update for every other field action; with no
        // field rights at all the data right decides alone.
        if (rights == null || rights.FieldRights.Count == 0)
        {
            return true;
        }

        var orga = this.OrganizationalUnitResolver.GetOrganizationalUnitId(item);
        // Field rights are filtered by action flag, exact field name, organizational unit (null
        // matches any) and condition. The field passes when none remain (NoRights) or the
        // remaining ones evaluate to Allowed.
        return rights.FieldRights
            .Where(x => x.Action.HasFlag(action) && x.Field?.Name == fieldName)
            .Where(x => x.OrganizationalUnitId == null || Equals(x.OrganizationalUnitId, orga))
            .Where(x => x.Condition == null || x.Condition(item))
            .EvaluateState()
            .IsIn(RightsCollectionState.NoRights, RightsCollectionState.Allowed);
    }

    protected bool IsFieldValueAllowed(object item, string fieldName, object? value, EffectiveRightsSet effectiveRights)
    {
        ArgumentGuard.ThrowIfNull(item, nameof(item));
        ArgumentGuard.ThrowIfNull(effectiveRights, nameof(effectiveRights));

        if (!this.IsSecurityEnabled)
        {
            return true;
        }

        var type = this.typeResolver.ResolveType(item);
        // A HasNoDataRightsAttribute decides alone: readonly types reject every value, and
        // non-readonly ones accept every value.
        var isReadOnly = IsReadonlyByAttribute(type);
        if (isReadOnly.HasValue)
        {
            return !isReadOnly.Value;
        }

        // Unlike the data right check, a type with no compiled rights rejects the value instead of
        // being registered with an empty entry.
        if (!effectiveRights.RightsPerType.TryGetValue(type, out var rights))
        {
            return false;
        }

        var orga = this.OrganizationalUnitResolver.GetOrganizationalUnitId(item);
        var rightCollection = rights.FieldValueRights
            .Where(x => x.Field?.Name == fieldName)
            .Where(x => x.OrganizationalUnitId == null || Equals(x.OrganizationalUnitId, orga))
            .Where(x => x.Condition == null || x.Condition(item));

        Assignee? deniedPriority = null;
        Assignee? allowedPriority = null;

        foreach (var right in rightCollection)
        {
            // A right with an empty value list applies to any value; otherwise it applies only
            // when the list contains this value. The list holds values parsed to the property
            // type, so the value must compare equal to one of them.
            if (right.Values.Count != 0 && !right.Values.Contains(value))
            {
                continue;
            }

            switch (right.State)
            {
                case RightState.Allow:
                    SetHighestPriority(ref allowedPriority, right.AssignedTo);
                    break;
                case RightState.Deny:
                    SetHighestPriority(ref deniedPriority, right.AssignedTo);
                    break;
            }
        }

        // No restrictions found (e.g. empty right list)
        if (deniedPriority == null)
        {
            return true;
        }

        // Rights are explicitly denied
        return allowedPriority != null && deniedPriority > allowedPriority;
    }

    protected bool HasCreateRight(Type type, EffectiveRightsSet effectiveRights, object? organizationalUnitId)
    {
        ArgumentGuard.ThrowIfNull(type, nameof(type));
        ArgumentGuard.ThrowIfNull(effectiveRights, nameof(effectiveRights));

        if (!this.IsSecurityEnabled)
        {
            return true;
        }

        // A missing type is registered with an empty entry in the caller's rights set, so the set
        // is modified as a side effect.
        if (!effectiveRights.RightsPerType.TryGetValue(type, out var rights))
        {
            rights = new RightsPerType(type);
            effectiveRights.RightsPerType[type] = rights;
        }

        var rightCollection = rights.DataRights.Where(x => x.Action.HasFlag(DataAction.Create));

        if (organizationalUnitId == null)
        {
            // Without a unit, any Create allow right is enough. Deny rights, unit restrictions and
            // conditions are not considered here.
            return rightCollection.Any(x => x.State == RightState.Allow);
        }

        rightCollection = rightCollection.Where(x => x.OrganizationalUnitId == null || Equals(x.OrganizationalUnitId, organizationalUnitId));

        // With a unit, rights for other units are dropped. Conditions are not evaluated, because
        // there is no item to test them on.
        return rightCollection.EvaluateState() == RightsCollectionState.Allowed;
    }

    protected EffectiveRightsSet BuildEffectiveRights(RightsSet rawRights)
    {
        ArgumentGuard.ThrowIfNull(rawRights, nameof(rawRights));

        var effectiveRights = new EffectiveRightsSet();

        // Action rights
        effectiveRights.ActionRights.AddRange(GetAllowedRights<ActionRight, int>(rawRights.ActionRights, x => x.Id));

        // Visual rights
        effectiveRights.VisualRights.AddRange(GetAllowedRights<VisualRight, string>(rawRights.VisualRights, x => x.Id));

        // Data rights
        var tasks = new List<Task>();
        // Collects every compiled right that shares a (resolved type, condition text) pair, so one
        // compiled predicate can be assigned to all of them.
        var conditions = new Dictionary<(Type, string), List<CompiledRightBase>>();
        // Raw types are resolved before keying, so several raw keys mapping to one type share
        // one entry and all their data rights are kept.
        foreach (var dataRight in rawRights.DataRights.GroupBy(x => x.Type))
        {
            var resolvedType = this.typeResolver.ResolveType(dataRight.Key);
            if (!effectiveRights.RightsPerType.TryGetValue(resolvedType, out var rightsPerType))
            {
                rightsPerType = new RightsPerType(resolvedType);
                effectiveRights.RightsPerType[resolvedType] = rightsPerType;
            }

            foreach (var x in dataRight)
            {
                var right = new CompiledDataRight
                {
                    State = x.State,
                    OrganizationalUnitId = x.OrganizationalUnitId,
                    Action = x.Action,
                    AssignedTo = x.AssignedTo
                };

                if (!string.IsNullOrEmpty(x.Condition))
                {
                    conditions
                        .GetOrAddValue((rightsPerType.Type, x.Condition))
                        .Add(right);
                }

                rightsPerType.DataRights.Add(right);
            }
        }

        // Field rights
        foreach (var fieldRight in rawRights.FieldRights.GroupBy(x => x.Type))
        {
            // Field rights are kept only for types that already gained an entry from data rights;
            // the others are silently skipped.
            var fieldRightType = this.typeResolver.ResolveType(fieldRight.Key);
            if (!effectiveRights.RightsPerType.TryGetValue(fieldRightType, out var rightsPerType))
            {
                continue;
            }

            foreach (var x in fieldRight)
            {
                var right = new CompiledFieldRight
                {
                    State = x.State,
                    OrganizationalUnitId = x.OrganizationalUnitId,
                    Action = x.Action,
                    AssignedTo = x.AssignedTo
                };

                if (!string.IsNullOrEmpty(x.FieldName))
                {
                    // The field name may be a property path, and the right binds to the last
                    // property on that path.
                    right.Field = fieldRightType.GetPropertiesOfPath(x.FieldName).Last();
                }

                if (!string.IsNullOrEmpty(x.Condition))
                {
                    conditions
                        .GetOrAddValue((rightsPerType.Type, x.Condition))
                        .Add(right);
                }

                rightsPerType.FieldRights.Add(right);
            }
        }

        // Field values rights
        object? value = null;
        foreach (var fieldValueRight in rawRights.FieldValueRights.GroupBy(x => x.Type))
        {
            var fieldRightType = this.typeResolver.ResolveType(fieldValueRight.Key);
            if (!effectiveRights.RightsPerType.TryGetValue(fieldRightType, out var rightsPerType))
            {
                continue;
            }

            foreach (var x in fieldValueRight)
            {
                var right = new CompiledFieldValueRight
                {
                    State = x.State,
                    OrganizationalUnitId = x.OrganizationalUnitId,
                    AssignedTo = x.AssignedTo,
                    Field = fieldRightType.GetPropertiesOfPath(x.FieldName).Last()
                };

                foreach (var s in x.Values)
                {
                    // Values that cannot be parsed to the property type are dropped. If every
                    // value fails, the list stays empty, and IsFieldValueAllowed then treats the
                    // right as applying to any value.
                    if (PrimitiveTypeParser.TryParse(right.Field.PropertyType, s, out value))
                    {
                        right.Values.Add(value);
                    }
                }

                if (!string.IsNullOrEmpty(x.Condition))
                {
                    conditions
                        .GetOrAddValue((rightsPerType.Type, x.Condition))
                        .Add(right);
                }

                rightsPerType.FieldValueRights.Add(right);
            }
        }

        // Compile conditions as predicates
        foreach (var condition in conditions)
        {
            // A cached predicate is reused without compiling. Otherwise compilation runs on the
            // thread pool, so all uncached conditions are compiled concurrently.
            if (this.conditionCache.TryGetValue(condition.Key, out var predicate))
            {
                condition.Value.ForEach(x => x.Condition = predicate);
                continue;
            }

            tasks.Add(Task.Run(async () =>
            {
                predicate = await this.PredicateBuilder
                    .CreatePredicateAsync(condition.Key.Item2, condition.Key.Item1)
                    .ConfigureAwait(false);

                // When two builds compile the same key at once, TryAdd keeps the first predicate
                // stored, while each build still assigns its own result to its rights.
                this.conditionCache.TryAdd(condition.Key, predicate);
                condition.Value.ForEach(x => x.Condition = predicate);
            }));
        }

        // Blocks until every predicate is assigned, so no returned right still carries an unset
        // condition. A failed compilation surfaces here as an AggregateException.
        Task.WhenAll(tasks).Wait();

        return effectiveRights;
    }

    /// <summary>
    /// For each id, returns the units where the id is allowed or denied and whether it is allowed
    /// globally. Ids that are allowed nowhere are dropped.
    /// </summary>
    private static IEnumerable<KeyValuePair<T2, OrganizationalUnits>> GetAllowedRights<T, T2>(
        IEnumerable<T> rights,
        Func<T, T2> getId)
        where T : RightBase
    {
        foreach (var grouping in rights.GroupBy(getId))
        {
            var orgaRights = new OrganizationalUnits();
            Assignee? assignedToGlobalAllowed = null;
            Assignee? assignedToGlobalDenied = null;

            // Groups are ordered by unit id so the null (global) group, which the default comparer
            // sorts first, sets the global allow and deny before any unit group reads them.
            foreach (var unitRights in grouping.GroupBy(x => x.OrganizationalUnitId).OrderBy(x => x.Key))
            {
                Assignee? assignedToAllowed = null;
                Assignee? assignedToDenied = null;
                foreach (var right in unitRights)
                {
                    switch (right.State)
                    {
                        case RightState.Allow:
                            SetHighestPriority(ref assignedToAllowed, right.AssignedTo);
                            break;
                        case RightState.Deny:
                            SetHighestPriority(ref assignedToDenied, right.AssignedTo);
                            break;
                    }
                }

                if (unitRights.Key == null)
                {
                    assignedToGlobalAllowed = assignedToAllowed;
                    assignedToGlobalDenied = assignedToDenied;
                    continue;
                }

                // A unit is allowed when its own best allow beats its own best deny, using the
                // IsAllowed rule.
                if (IsAllowed(assignedToAllowed, assignedToDenied))
                {
                    orgaRights.AllowedOrganizationalUnits.Add(unitRights.Key);
                }
                else if (assignedToGlobalAllowed >= assignedToDenied)
                {
                    orgaRights.DeniedOrganizationalUnits.Add(unitRights.Key);
                }
            }

            orgaRights.AllowGlobal = IsAllowed(assignedToGlobalAllowed, assignedToGlobalDenied);

            // An id denied globally and allowed for no unit is omitted entirely.
            if (orgaRights.AllowGlobal || orgaRights.AllowedOrganizationalUnits.Count > 0)
            {
                yield return new KeyValuePair<T2, OrganizationalUnits>(grouping.Key, orgaRights);
            }
        }
    }

    /// <summary>
    /// Returns null when the type has no HasNoDataRightsAttribute; otherwise returns its IsReadonly
    /// flag. Only attributes declared directly on the type are read.
    /// </summary>
    private static bool? IsReadonlyByAttribute(Type type)
    {
        return type
            .GetCustomAttributes(false)
            .OfType<HasNoDataRightsAttribute>()
            .SingleOrDefault()?
            .IsReadonly;
    }

    /// <summary>
    /// Keeps the smallest Assignee seen, since a lower value ranks higher. For example, with a
    /// current value of 3, a new 1 replaces it and a new 5 does not.
    /// </summary>
    private static void SetHighestPriority(ref Assignee? currentAssignee, Assignee newAssignee)
    {
        if (currentAssignee == null || currentAssignee > newAssignee)
        {
            currentAssignee = newAssignee;
        }
    }

    /// <summary>
    /// An allow counts only when there is no deny, or the deny has a strictly higher value than the
    /// allow.
    /// </summary>
    private static bool IsAllowed([CanBeNull] Assignee? allowed, [CanBeNull] Assignee? denied)
    {
        return allowed != null && (denied == null || denied > allowed);
    }

    [CanBeNull]
    private object? GetOwner(object item)
    {
        var type = item.GetType();
        // The property comes from one of the item's interfaces and is read on the item itself. The
        // cache is keyed by runtime type, not the resolved type.
        return this.ownerCache.GetOrAdd(type, t =>
            t.GetInterfaces()
                .SelectMany(x => x.GetProperties())
                .FirstOrDefault(x => x.HasAttribute<OwnerAttribute>()))?
            .GetValue(item);
    }

    private bool HasDataRight(object item, DataAction action, EffectiveRightsSet effectiveRights, out RightsPerType? rights)
    {
        rights = null;
        var type = this.typeResolver.ResolveType(item);
        var isReadOnly = IsReadonlyByAttribute(type);
        if (isReadOnly.HasValue)
        {
            // Non-readonly attributed types allow every action, while readonly ones allow only
            // Read, Export and Print.
            return !isReadOnly.Value || action.IsIn(DataAction.Read, DataAction.Export, DataAction.Print);
        }

        if (!effectiveRights.RightsPerType.TryGetValue(type, out rights))
        {
            rights = new RightsPerType(type);
            effectiveRights.RightsPerType[type] = rights;
        }

        var orga = this.OrganizationalUnitResolver.GetOrganizationalUnitId(item);
        var state = rights.DataRights
            .Where(x => x.Action.HasFlag(action))
            .Where(x => x.OrganizationalUnitId == null || Equals(x.OrganizationalUnitId, orga))
            .Where(x => x.Condition == null || x.Condition(item))
            .EvaluateState();

        // No matching data right denies access.
        if (state == RightsCollectionState.NoRights)
        {
            return false;
        }

        // Once any right matches, an item with an owner takes its result from the owner's own data
        // right check for the same action. The item's Allowed or Denied state is then disregarded,
        // and the rights returned remain those of the item's type.
        var owner = this.GetOwner(item);
        return owner != null
            ? this.HasDataRight(owner, action, effectiveRights)
            : state == RightsCollectionState.Allowed;
    }
}
