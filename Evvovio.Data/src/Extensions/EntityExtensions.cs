using System.Collections.Concurrent;
using System.Reflection;
using Evvovio.Core;
using Evvovio.Metadata.Attributes;

namespace Evvovio.Data.Extensions;

/// <summary>
/// Reads the owner, owned and parent members of entities. The attributes sit on the entity
/// interfaces, so the type and all its interfaces are searched.
/// </summary>
public static class EntityExtensions
{
    private static readonly ConcurrentDictionary<Type, PropertyInfo> OwnerProperties = new();
    private static readonly ConcurrentDictionary<Type, PropertyInfo> ParentProperties = new();

    /// <summary>
    /// Gets the property marked with <see cref="OwnerAttribute"/> that leads from an owned entity to
    /// its owner, or null when the entity is not owned.
    /// </summary>
    public static PropertyInfo GetOwnerProperty(this object entity)
    {
        ArgumentGuard.ThrowIfNull(entity, nameof(entity));

        return OwnerProperties.GetOrAdd(entity.GetType(), x => FindProperty(x, p => p.GetCustomAttribute<OwnerAttribute>() != null));
    }

    /// <summary>
    /// Gets the properties that hold owned entities (members whose metadata has IsOwner).
    /// </summary>
    public static IEnumerable<PropertyInfo> GetOwnedProperties(this Type type)
    {
        ArgumentGuard.ThrowIfNull(type, nameof(type));

        return GetTypeAndInterfaces(type)
            .SelectMany(x => x.GetProperties())
            .Where(x => x.GetCustomAttribute<MemberMetadataAttribute>()?.IsOwner == true)
            .GroupBy(x => x.Name)
            .Select(x => x.First());
    }

    /// <summary>
    /// Gets the owner of the entity, if it is owned and its owner is loaded.
    /// </summary>
    public static IEnumerable<object> GetOwnerEntities(this IEntityInfo entityInfo)
    {
        ArgumentGuard.ThrowIfNull(entityInfo, nameof(entityInfo));

        var owner = entityInfo.Entity.GetOwnerProperty()?.GetValue(entityInfo.Entity);
        return owner == null ? Enumerable.Empty<object>() : new[] { owner };
    }

    /// <summary>
    /// Adds the entities and, for each, its owner, the owner's owner and so on to the set. An owner
    /// that is not loaded is looked up by its owner id through the data context.
    /// </summary>
    public static void AddEntitiesAndOwners(this IEnumerable<object> entities, HashSet<object> result, IDataContext dataContext)
    {
        ArgumentGuard.ThrowIfNull(entities, nameof(entities));
        ArgumentGuard.ThrowIfNull(result, nameof(result));

        foreach (var entity in entities)
        {
            var visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
            for (var current = entity; current != null && visited.Add(current); current = GetOwner(current, dataContext))
            {
                result.Add(current);
            }
        }
    }

    /// <summary>
    /// Gets the id of the entity's parent (the member marked with <see cref="ParentAttribute"/>),
    /// read from its id member, or null when it has none.
    /// </summary>
    public static object GetParentId(this object entity)
    {
        ArgumentGuard.ThrowIfNull(entity, nameof(entity));

        var parentProperty = ParentProperties.GetOrAdd(entity.GetType(), x => FindProperty(x, p => p.GetCustomAttribute<ParentAttribute>() != null));
        if (parentProperty == null)
        {
            return null;
        }

        var parentIdProperty = entity.GetType().GetProperty(IdAccess.GetCorrespondingIdMemberName(parentProperty.Name));
        if (parentIdProperty != null)
        {
            return parentIdProperty.GetValue(entity);
        }

        var parent = parentProperty.GetValue(entity);
        return parent != null && IdAccess.TryGetId(parent, out var parentId) ? parentId : null;
    }

    /// <summary>
    /// Gets the id of the entity's parent as <typeparamref name="T"/>, or the default value.
    /// </summary>
    public static T GetParentId<T>(this object entity)
    {
        return entity.GetParentId() is T parentId ? parentId : default;
    }

    /// <summary>
    /// Gets whether the object is an entity, that is its type or one of its interfaces is marked
    /// with <see cref="EntityAttribute"/>.
    /// </summary>
    public static bool IsEntity(this object item)
    {
        ArgumentGuard.ThrowIfNull(item, nameof(item));

        return GetTypeAndInterfaces(item.GetType()).Any(x => x.GetCustomAttribute<EntityAttribute>() != null);
    }

    /// <summary>
    /// Adds the values of all properties of type <typeparamref name="TValue"/> of the items to the
    /// target; null values are left out.
    /// </summary>
    public static void AddPropertyValues<TSource, TValue>(this IEnumerable<TSource> items, ICollection<TValue> target)
    {
        ArgumentGuard.ThrowIfNull(items, nameof(items));
        ArgumentGuard.ThrowIfNull(target, nameof(target));

        foreach (var item in items.Where(x => x != null))
        {
            var properties = item.GetType().GetProperties()
                .Where(x => typeof(TValue).IsAssignableFrom(x.PropertyType) && x.CanRead && x.GetIndexParameters().Length == 0);
            foreach (var property in properties)
            {
                if (property.GetValue(item) is TValue value)
                {
                    target.Add(value);
                }
            }
        }
    }

    private static object GetOwner(object entity, IDataContext dataContext)
    {
        var ownerProperty = entity.GetOwnerProperty();
        if (ownerProperty == null)
        {
            return null;
        }

        var owner = ownerProperty.GetValue(entity);
        if (owner != null || dataContext == null)
        {
            return owner;
        }

        var ownerIdProperty = entity.GetType().GetProperty(IdAccess.GetCorrespondingIdMemberName(ownerProperty.Name));
        var ownerId = ownerIdProperty?.GetValue(entity);
        return IdAccess.IsIdFilled(ownerId) ? dataContext.FindById(ownerId, ownerProperty.PropertyType) : null;
    }

    private static PropertyInfo FindProperty(Type type, Func<PropertyInfo, bool> predicate)
    {
        return GetTypeAndInterfaces(type).SelectMany(x => x.GetProperties()).FirstOrDefault(predicate);
    }

    private static IEnumerable<Type> GetTypeAndInterfaces(Type type)
    {
        return new[] { type }.Concat(type.GetInterfaces());
    }
}
