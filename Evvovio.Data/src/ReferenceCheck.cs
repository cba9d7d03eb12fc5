/*
 * Finds which entities reference a given entity, and which entities of a type nobody references,
 * by building LINQ predicates from entity metadata and running them as queries. For each root
 * entity type a ReferenceFilters set is built once and cached. It holds, per referencing entity
 * type, the member paths that lead to a key of the referenced type, plus any registered custom
 * predicates. At query time each ReferenceFilter turns these into one OR-ed expression on its
 * referencing type, fed with the referenced entity's key values. The public methods either collect
 * the matches or stop at the first one.
 */
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;
using Evvovio.Core;
using Evvovio.Core.Localization;
using Evvovio.Core.Extensions;
using Evvovio.Data.Extensions;
using Evvovio.Metadata;
using Evvovio.Metadata.Attributes;

namespace Evvovio.Data;

public class ReferenceCheck : IReferenceCheck
{
    private static readonly ILocalizationService Localizer = Data.Localizer.Instance;

    private readonly IDataContextFactory dataContextFactory;
    private readonly IMetadataService metadataService;

    /// <summary>
    /// Keyed by the root type from GetRootEntityType, so entity classes sharing one root interface
    /// share one filter set.
    /// </summary>
    private readonly ConcurrentDictionary<Type, ReferenceFilters> referencesCache = new();

    public ReferenceCheck(IDataContextFactory dataContextFactory, IMetadataService metadataService)
    {
        ArgumentGuard.ThrowIfNull(dataContextFactory);
        ArgumentGuard.ThrowIfNull(metadataService);

        this.dataContextFactory = dataContextFactory;
        this.metadataService = metadataService;
    }

    public Task<IEnumerable<T>> FindUnusedSecureAsync<T>(ISecurityExpressionModifier? securityExpressionModifier, object? userId, Expression<Func<T, bool>>? filter = null, IDataContext? dataContext = null, CancellationToken cancellationToken = default)
        where T : class
    {
        return Task.Run(
            () =>
            {
                // A context passed in is used as it is and left open; one created here has
                // tracking and lazy loading switched off and is disposed in the finally block.
                var dc = dataContext ?? this.dataContextFactory.CreateContext();
                if (dataContext == null)
                {
                    dc.DisableTrackingAndLazyLoading();
                }

                try
                {
                    IQueryable<T> all = dc.Query<T>();

                    if (filter != null)
                    {
                        all = all.Where(filter);
                    }
                    
                    // Security filtering runs only when both a modifier and a user id are given
                    // and the modifier asks for it on T; FindUnusedAsync passes nulls and so skips
                    // it.
                    if (securityExpressionModifier != null && userId != null && securityExpressionModifier.NeedsSecurityFilter(typeof(T), userId))
                    {
                        all = all.ApplySecurityFilter(securityExpressionModifier, userId);
                    }

                    var filters = this.GetFilters(typeof(T));

                    var unused = new HashSet<T>();
                    // Every candidate is loaded first and then checked one by one; each check runs
                    // up to one query per referencing type and stops at the first that returns a
                    // row.
                    foreach (var entity in all.ToList())
                    {
                        if (!IsInUse(entity, dc, filters))
                        {
                            unused.Add(entity);
                        }
                    }

                    return (IEnumerable<T>)unused;
                }
                finally
                {
                    if (dataContext == null)
                    {
                        dc.Dispose();
                    }
                }
            });
    }

    public Task<IEnumerable<T>> FindUnusedAsync<T>(Expression<Func<T, bool>>? filter = null, IDataContext? dataContext = null, CancellationToken cancellationToken = default)
        where T : class =>
        this.FindUnusedSecureAsync<T>(null, null, filter, dataContext, cancellationToken);

    public Task<IEnumerable<object>> FindUsagesAsync(Type type, object id, IDataContext? dataContext = null, CancellationToken cancellationToken = default)
    {
        return Task.Run(() =>
        {
            var dc = dataContext ?? this.dataContextFactory.CreateContext();
            if (dataContext == null)
            {
                dc.DisableTrackingAndLazyLoading();
            }

            try
            {
                // A missing entity is reported here as ArgumentException carrying the type name
                // and id.
                var entity = dc.FindById(id, type);
                if (entity == null)
                {
                    throw new ArgumentException(Localizer.Localize("Could not find entity of type {0} with id {1}", type.Name, id));
                }

                var filters = this.GetFilters(type);

                var references = new HashSet<object>();
                // Results from all referencing types are merged; the HashSet drops an entity
                // returned more than once.
                foreach (var filter in filters.Filters)
                {
                    references.AddRange(filter.GetReferencingEntitiesOfType(dc, entity));
                }

                return (IEnumerable<object>)references;
            }
            finally
            {
                if (dataContext == null)
                {
                    dc.Dispose();
                }
            }
        });
    }

    public Task<bool> IsInUseAsnyc(Type type, object id, CancellationToken cancellationToken = default)
    {
        return Task.Run(() =>
        {
            // Always works on its own context, disposed by the using declaration when the delegate
            // returns.
            using var dataContext = this.dataContextFactory.CreateContext();
            dataContext.DisableTrackingAndLazyLoading();

            var entity = dataContext.FindById(id, type);
            if (entity == null)
            {
                throw new InvalidOperationException();
            }

            var filters = this.GetFilters(type);

            return IsInUse(entity, dataContext, filters);
        });
    }

    public void RegisterCustomPredicate(Type referenceType, Type entityType, LambdaExpression predicate)
    {
        // Changes the cached filter set of the root type, so the predicate applies to every later
        // check on that type. BuildExpression binds the lambda's first parameter to the
        // referencing entity and its second to the referenced entity.
        this.GetFilters(referenceType).AddCustomFilter(entityType, predicate);
    }

    private static bool IsInUse(object entity, IDataContext dataContext, ReferenceFilters filters)
    {
        foreach (var filter in filters.Filters)
        {
            if (filter.GetReferencingEntitiesOfType(dataContext, entity).Any())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Follows the first interface marked with EntityAttribute, then that interface's own marked
    /// interfaces, until none is left. Example: Customer implements ICustomer, which extends
    /// IParty, both marked; whichever of the two GetInterfaces lists first, the result is IParty.
    /// </summary>
    private static Type? GetRootEntityType(Type type)
    {
        var baseInterface = type
            .GetInterfaces()
            .FirstOrDefault(x => x.HasAttribute<EntityAttribute>());
        if (baseInterface != null)
        {
            baseInterface = GetRootEntityType(baseInterface);
        }
        else
        {
            baseInterface = type;
        }

        return baseInterface;
    }

    /// <summary>
    /// Walks one entity type's members and adds a path for each member that points at
    /// referencedType. filterType is the entity that will be queried, and path holds the members
    /// crossed so far to reach typeMetadata's type.
    /// </summary>
    private static void AddMembers(Type referencedType, Type filterType, TypeMetadata typeMetadata, ReferenceFilters filters, IEnumerable<MemberInfo> path)
    {
        foreach (var member in typeMetadata.Members)
        {
            // The link from an owned part back to its owner is not recorded as a reference.
            if (member.IsOwnerReference)
            {
                continue;
            }

            if (member.DeclaringType != typeMetadata.Type)
            {
                continue;
            }

            if (member.Attributes.OfType<IgnoreForReferenceCheckAttribute>().Any())
            {
                continue;
            }

            // Complex and owner members are not references themselves; their inner members are
            // searched with the path extended, still queried on filterType.
            if (member.IsComplexType || member.IsOwner)
            {
                if (member.MemberTypeMetadata != null)
                {
                    var newPath = path.ToList();
                    newPath.Add(member.MemberInfo);
                    AddMembers(referencedType, filterType, member.MemberTypeMetadata, filters, newPath);
                }
            }
            else
            {
                // Navigation to the referenced type: the path ends at the target's id property and
                // is compared with the referenced entity's "Id" value. Example: Order.Customer
                // gives path [Customer, Id] with filter type Order.
                if (member.MemberTypeMetadata != null && member.MemberTypeMetadata.Type.IsAssignableTo(referencedType))
                {
                    var idProperty = member.MemberTypeMetadata.Type.GetIdProperty();

                    var newPath = path.ToList();
                    newPath.Add(member.MemberInfo);
                    newPath.Add(idProperty);

                    filters.AddMemberPath(filterType, "Id", newPath.ToArray());

                    // A navigation member is never also checked for a ReferencesAttribute.
                    continue;
                }

                var referencesAttribute = member.Attributes.OfType<ReferencesAttribute>().FirstOrDefault();
                // A scalar holding a key of another type; skipped when the attribute allows values
                // outside the referenced set.
                if (referencesAttribute != null && !referencesAttribute.AllowCustomValue)
                {
                    if (referencesAttribute.ReferencedType.IsAssignableTo(referencedType))
                    {
                        var newPath = path.ToList();
                        newPath.Add(member.MemberInfo);

                        // Here the path ends at the scalar itself and is compared with the
                        // referenced entity's property named by the attribute.
                        filters.AddMemberPath(filterType, referencesAttribute.ReferencedProperty, newPath.ToArray());
                    }
                }
            }
        }
    }

    private ReferenceFilters GetFilters(Type type)
    {
        // Derived types are looked up by their root, so all of them share one cached set.
        type = GetRootEntityType(type)!;

        if (this.referencesCache.TryGetValue(type, out var filters))
        {
            return filters;
        }

        filters = new ReferenceFilters();

        this.AddReferencingMembersForType(type, filters);

        // Two threads that miss the cache together may both build a set; TryAdd keeps the first,
        // and the other caller goes on with its own copy.
        this.referencesCache.TryAdd(type, filters);

        return filters;
    }

    private void AddReferencingMembersForType(Type type, ReferenceFilters filters)
    {
        // Each entity type that isn't owned is scanned as a possible referencing type, with type
        // as the target.
        var notOwnedMetadatas = this.metadataService.TypeMetadata.Where(x => x.IsEntity && !x.IsOwned);
        foreach (var otherTypeMetadata in notOwnedMetadatas)
        {
            AddMembers(type, otherTypeMetadata.Type, otherTypeMetadata, filters, Enumerable.Empty<MemberInfo>());
        }

        // An owned type whose owner reference points at type is treated as part of it: members
        // referencing the owned type are added to this same filter set, recursively.
        var ownedMetadatas = this.metadataService.TypeMetadata.Where(x => x.IsEntity && x.IsOwned);
        foreach (var otherTypeMetadata in ownedMetadatas)
        {
            var ownerProperty = otherTypeMetadata.Members.FirstOrDefault(x => x.IsOwnerReference);
            if (ownerProperty == null)
            {
                continue;
            }

            if (!ownerProperty.MemberType.IsAssignableTo(type))
            {
                continue;
            }

            this.AddReferencingMembersForType(otherTypeMetadata.Type, filters);
        }
    }

    /// <summary>
    /// One ReferenceFilter per referencing entity type, created when the first path or custom
    /// predicate for that type arrives.
    /// </summary>
    private class ReferenceFilters
    {
        private readonly Dictionary<Type, ReferenceFilter> filters = new();

        public IEnumerable<ReferenceFilter> Filters => this.filters.Values;

        public void AddMemberPath(Type type, string referencedMember, MemberInfo[] memberPath)
        {
            this.filters.GetOrAddValue(type, () => new ReferenceFilter(type))
                .MemberPaths.Add((referencedMember, memberPath));
        }

        public void AddCustomFilter(Type type, LambdaExpression predicate)
        {
            this.filters.GetOrAddValue(type, () => new ReferenceFilter(type))
                .CustomExpressions.Add(predicate);
        }
    }

    private class ReferenceFilter
    {
        /// <summary>
        /// The private generic overload, closed over each filter's entity type so that its queries
        /// are typed.
        /// </summary>
        private static readonly MethodInfo GetReferencingEntitiesOfTypeMethod = typeof(ReferenceFilter)
            .GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
            .First(x => x.IsGenericMethod && x.Name == nameof(GetReferencingEntitiesOfType));
        /// <summary>
        /// Enumerable.Any with a predicate, used inside generated trees to step through collection
        /// members.
        /// </summary>
        private static readonly MethodInfo AnyMethod = typeof(Enumerable).GetMethods(BindingFlags.Public | BindingFlags.Static)
            .First(x => x.Name == nameof(Enumerable.Any) && x.GetParameters().Length == 2);

        private readonly MethodInfo getReferencingEntitiesOfTypeMethod;

        public ReferenceFilter(Type type)
        {
            this.getReferencingEntitiesOfTypeMethod = GetReferencingEntitiesOfTypeMethod.MakeGenericMethod(type);
        }

        public IList<(string ReferencingMember, MemberInfo[] MemberPath)> MemberPaths { get; } = new List<(string ReferencingMember, MemberInfo[] MemberPath)>();

        public IList<LambdaExpression> CustomExpressions { get; } = new List<LambdaExpression>();

        /// <summary>
        /// Walks memberPath from entityParameter, building property access. A collection member
        /// other than string ends the walk with .Any over a nested predicate for the rest of the
        /// path; index is passed by ref so the nested call carries on where this one stopped.
        /// Example: [Lines, Product, Id] on Order gives e =&gt; e.Lines.Any(x =&gt; x.Product.Id ==
        /// value).
        /// </summary>
        private static Expression BuildPredicate(ParameterExpression entityParameter, Expression value, MemberInfo[] memberPath, ref int index)
        {
            Expression explorer = entityParameter;
            while (index < memberPath.Length)
            {
                // Paths hold only properties, as this cast requires.
                var property = (PropertyInfo)memberPath[index];
                explorer = Expression.Property(explorer, property);

                if (explorer.Type != typeof(string) && explorer.Type.TryGetEnumerableItemType(out var itemType))
                {
                    // explorer = items
                    var itemParameter = Expression.Parameter(itemType); // x
                    var anyMethod = AnyMethod.MakeGenericMethod(itemType);
                    ++index;
                    var anyExpression = Expression.Lambda(BuildPredicate(itemParameter, value, memberPath, ref index), itemParameter);

                    // .Any(x => ...);
                    return Expression.Call(null, anyMethod, explorer, anyExpression);
                }

                ++index;
            }

            // A nullable key member is compared with the value converted to the same nullable
            // type, for example int? against an int constant.
            if (explorer.Type != value.Type && explorer.Type.IsGenericTypeOf(typeof(Nullable<>)))
            {
                value = Expression.Convert(value, explorer.Type);
            }

            // A string value against a non-string member compares the member's ToString() result.
            if (value.Type == typeof(string) && explorer.Type != typeof(string))
            {
                explorer = Expression.Call(explorer, typeof(object).GetMethod(nameof(ToString))!);
            }

            return Expression.Equal(explorer, value);
        }

        public IQueryable<object> GetReferencingEntitiesOfType(IDataContext dataContext, object entity)
        {
            return (IQueryable<object>)this.getReferencingEntitiesOfTypeMethod.Invoke(this, new object[] { dataContext, entity })!;
        }

        private IQueryable<T> GetReferencingEntitiesOfType<T>(IDataContext dataContext, object entity)
        {
            var expression = this.BuildExpression<T>(entity);
            if (expression == null)
            {
                // With no paths and no custom predicates the result is an empty sequence, and the
                // data context is not queried.
                return Enumerable.Empty<T>().AsQueryable();
            }

            return dataContext.Query<T>().Where(expression);
        }

        private Expression<Func<T, bool>>? BuildExpression<T>(object entity)
        {
            Expression? completePredicate = null;

            var entityParameter = Expression.Parameter(typeof(T));
            // Paths are grouped by referenced member so that member's value is read from the
            // entity once per group.
            foreach (var referenceGroup in this.MemberPaths.GroupBy(x => x.ReferencingMember))
            {
                // Read by reflection from the entity's runtime type; the property must exist, and
                // its current value is embedded as a constant.
                var referencedValue = Expression.Constant(entity.GetType().GetProperty(referenceGroup.Key)!.GetValue(entity));

                foreach (var (_, memberPath) in referenceGroup)
                {
                    var index = 0;
                    var predicate = BuildPredicate(entityParameter, referencedValue, memberPath, ref index);

                    // All paths and custom predicates are OR-ed, so any single match makes the
                    // entity a referencer.
                    completePredicate = completePredicate == null ? predicate : Expression.OrElse(completePredicate, predicate);
                }
            }

            foreach (var expression in this.CustomExpressions)
            {
                // The custom lambda's first parameter becomes the queried entity and its second
                // the referenced entity as a constant.
                var paramReplacer = new ParamReplacer
                {
                    Params =
                    {
                        { expression.Parameters[0], entityParameter },
                        { expression.Parameters[1], Expression.Constant(entity) },
                    },
                };

                var body = paramReplacer.Visit(expression.Body);
                completePredicate = completePredicate == null ? body : Expression.OrElse(completePredicate, body);
            }

            if (completePredicate == null)
            {
                return null;
            }

            var entityType = entity.GetType();
            // When the queried type can hold the entity itself, that entity is excluded so a
            // self-reference doesn't count as a use.
            if (typeof(T).IsAssignableFrom(entityType))
            {
                completePredicate = Expression.AndAlso(
                    completePredicate,
                    Expression.NotEqual(
                        entityParameter,
                        Expression.Constant(entity)));
            }

            return Expression.Lambda<Func<T, bool>>(completePredicate, entityParameter);
        }
    }

    private class ParamReplacer : ExpressionVisitor
    {
        /// <summary>
        /// Maps each parameter to replace onto its substitute; unmapped parameters are left
        /// unchanged.
        /// </summary>
        public Dictionary<ParameterExpression, Expression> Params { get; } = new();

        protected override Expression VisitParameter(ParameterExpression node)
        {
            if (this.Params.TryGetValue(node, out var replacement))
            {
                return replacement;
            }

            return base.VisitParameter(node);
        }
    }
}
