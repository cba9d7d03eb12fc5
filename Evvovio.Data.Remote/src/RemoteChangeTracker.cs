/*
 * Tracks entity objects for a remote data context. It registers each entity with a state, listens
 * to property and collection change notifications to mark entities modified and record collection
 * edits, and merges freshly loaded objects into instances it already tracks. Objects enter through
 * SetState or through MaterializeEntities and UpdateEntities, which go via ResolveEntity.
 * ResolveEntity either copies fields into the tracked instance (AssignFieldValues) or starts
 * tracking the new object (AddToChangeTracking), which walks its non-public fields and recurses
 * into references, complex types and collections. Three maps hold the shared state: tracked
 * entities keyed by the objects themselves, an id cache keyed by type and id, and observed
 * collections with their owner; Dispose unsubscribes the handlers and clears all three.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;
using Evvovio.Metadata;
using Evvovio.Metadata.Attributes;
using Localizer = Evvovio.Data.Remote.Localizer;

#nullable enable

namespace Evvovio.Data.Remote;

public sealed class RemoteChangeTracker : IChangeTracker
{
    private static readonly ILocalizationService Localizer = Remote.Localizer.Instance;
    /// <summary>
    /// Keys use the entity objects' own equality, so a different instance that compares equal finds
    /// an existing entry; Entity and AddEntityInfoToTrackingList compare references to tell the two
    /// apart. The field is not readonly because RebuildEntitiesDictionary replaces it.
    /// </summary>
    private Dictionary<object, EntityInfo> entities = new();
    /// <summary>
    /// Filled in AddToChangeTracking under every type of an entity's hierarchy below object, so a
    /// lookup by a base type finds the same instance; cleared by Dispose.
    /// </summary>
    private readonly Dictionary<(Type Type, object Id), object> entitiesByIdCache = new();
    /// <summary>
    /// Maps each observed collection to its owning entity and the property name with an upper-cased
    /// first letter, which EntityCollection_CollectionChanged reads to know where a change belongs.
    /// </summary>
    private readonly Dictionary<INotifyCollectionChanged, (object, string)> trackedCollections = new();
    private readonly RemoteContext remoteContext;
    private readonly RemoteLazyLoader remoteLazyLoader;
    private readonly IEntityCache? entityCache;

    internal RemoteChangeTracker(RemoteContext remoteContext, RemoteModelDescription modelDescription, IEntityCache? entityCache)
    {
        this.remoteContext = remoteContext;
        ModelDescription = modelDescription;
        remoteLazyLoader = new RemoteLazyLoader(remoteContext, this);
        this.entityCache = entityCache;
    }

    /// <summary>
    /// When false, MaterializeEntities hands back its input untouched and nothing is tracked.
    /// </summary>
    public bool TrackEntities { get; set; } = true;

    public bool IsLazyLoadingEnabled { get; set; } = true;

    IEnumerable<IEntityInfo> IChangeTracker.Entities => Entities;

    /// <summary>
    /// True only inside UpdateEntities; MaterializeEntities reads it as the reload flag, so
    /// materialization nested in a reload also overwrites fields.
    /// </summary>
    internal bool IsReloading { get; set; }

    internal IEnumerable<EntityInfo> Entities => entities.Values;

    internal RemoteModelDescription ModelDescription { get; }

    IEntityInfo IChangeTracker.Entity(object entity)
    {
        return Entity(entity);
    }

    /// <summary>
    /// Only entities implementing INotifyPropertyChanged were subscribed, so only those are
    /// unsubscribed.
    /// </summary>
    internal void Dispose()
    {
        foreach (var notifyPropertyChanged in entities.Keys.OfType<INotifyPropertyChanged>())
        {
            notifyPropertyChanged.PropertyChanged -= Entity_PropertyChanged;
        }

        foreach (var collection in trackedCollections.Keys)
        {
            collection.CollectionChanged -= EntityCollection_CollectionChanged;
        }

        entities.Clear();
        entitiesByIdCache.Clear();
        trackedCollections.Clear();
    }

    /// <summary>
    /// Returns the tracked info only when the stored entry holds this very instance; otherwise it
    /// builds a new Detached info that is not added to the dictionary. The type check and its
    /// exception apply only to that untracked path.
    /// </summary>
    internal EntityInfo Entity(object entity)
    {
        if (!entities.TryGetValue(entity, out var entityInfo) || entityInfo.Entity != entity)
        {
            if (!ModelDescription.GetTypeKind(entity.GetType()).IsIn(ModelTypeKind.Entity, ModelTypeKind.ComplexType))
            {
                throw new InvalidOperationException(Localizer.Localize("Type {0} is no entity type.", entity.GetType().Name));
            }

            entityInfo = new EntityInfo(entity, EntityState.Detached, remoteContext);
        }

        return entityInfo;
    }

    /// <summary>
    /// Re-keys every entry by its EntityInfo's current Entity, so entries are found again after the
    /// key objects' equality or hash has changed; two entities that now compare equal make
    /// ToDictionary throw.
    /// </summary>
    internal void RebuildEntitiesDictionary()
    {
        entities = entities.Values.ToDictionary(x => x.Entity);
    }

    /// <summary>
    /// Marks every tracked entity Unchanged and forgets its recorded property and collection edits.
    /// </summary>
    internal void ResetEntities()
    {
        foreach (var entry in entities.Values)
        {
            // Entities registered with state Added were never subscribed by AddToChangeTracking;
            // removing before adding keeps one subscription even if the handler was already
            // attached.
            if (entry.State == EntityState.Added && entry.Entity is INotifyPropertyChanged notifyPropertyChanged)
            {
                notifyPropertyChanged.PropertyChanged -= Entity_PropertyChanged;
                notifyPropertyChanged.PropertyChanged += Entity_PropertyChanged;
            }

            entry.SetState(EntityState.Unchanged);
            entry.ModifiedProperties.Clear();
            entry.ModifiedCollections.Clear();
        }
    }

    /// <summary>
    /// Looks up the id cache under typeof(T) exactly, then falls back to the optional entity cache
    /// if it caches T. A hit there goes through MaterializeEntities, so the cached object is merged
    /// into or becomes a tracked instance before it is returned.
    /// </summary>
    internal bool TryGetEntityFromCache<T>(object id, [MaybeNullWhen(false)] out object entity)
        where T : class
    {
        if (!entitiesByIdCache.TryGetValue((typeof(T), id), out entity) && entityCache != null && entityCache.IsCached(typeof(T)))
        {
            var cachedEntity = entityCache.GetEntity<T>(id);
            if (cachedEntity != null)
            {
                entity = MaterializeEntities(new[] { cachedEntity }).Cast<object>().FirstOrDefault();
            }
        }

        return entity != null;
    }

    /// <summary>
    /// Maps T to its concrete type first; this finds entities because the id cache also holds
    /// entries under every base type.
    /// </summary>
    internal bool TryFindEntity<T>(object id, [MaybeNullWhen(false)] out object entity)
        where T : class
    {
        var concreteType = remoteContext.TypeMapping.GetConcreteType(typeof(T));
        return entitiesByIdCache.TryGetValue((concreteType, id), out entity);
    }
    
    /// <summary>
    /// Merges reloaded objects with reload set, so tracked instances receive the loaded scalar
    /// values; one visited set spans the whole batch, so an object shared by several graphs is
    /// merged once.
    /// </summary>
    internal void UpdateEntities(IEnumerable<object> entities)
    {
        using (new TemporaryValueChange(() => IsReloading = true, () => IsReloading = false))
        {
            var visitedObjects = new HashSet<object>();
            entities.ForEach(x => ResolveEntity(x, EntityState.Unchanged, true, visitedObjects));
        }
    }

    /// <summary>
    /// Nulls are dropped and resolution is lazy: nothing is tracked until the result is enumerated,
    /// and IsReloading is read per element at that time. All elements share one visited set, so an
    /// object reached twice is merged only the first time.
    /// </summary>
    internal IEnumerable MaterializeEntities(IEnumerable entities)
    {
        if (!TrackEntities)
        {
            return entities;
        }

        var visitedObjects = new HashSet<object>();
        return entities.Cast<object>().WhereNotNull().Select(x => ResolveEntity(x, EntityState.Unchanged, IsReloading, visitedObjects).Entity);
    }

    internal void SetState(object entity, EntityState newState, bool trackGraph)
    {
        var entityInfo = Entity(entity);
        SetState(entityInfo, newState, trackGraph);
    }

    /// <summary>
    /// Setting the current state again does nothing. Any state other than Detached or Deleted goes
    /// through AddToChangeTracking, which may turn it into Added when the entity's id is default.
    /// </summary>
    internal void SetState(EntityInfo entityInfo, EntityState newState, bool trackGraph)
    {
        if (entityInfo.State == newState)
        {
            return;
        }

        switch (newState)
        {
            case EntityState.Detached:
                Detach(entityInfo);
                break;
            case EntityState.Deleted:
                DeleteEntity(entityInfo);
                break;
            default:
                AddToChangeTracking(entityInfo, newState, trackGraph, new HashSet<object>());
                break;
        }
    }

    /// <summary>
    /// Removing the handler before adding it keeps re-tracking the same collection from subscribing
    /// twice; the owner mapping is overwritten with the latest values.
    /// </summary>
    internal void TrackList(INotifyCollectionChanged collection, object entity, string collectionPropertyName)
    {
        collection.CollectionChanged -= EntityCollection_CollectionChanged;
        trackedCollections[collection] = (entity, collectionPropertyName);
        collection.CollectionChanged += EntityCollection_CollectionChanged;
    }

    /// <summary>
    /// Only a null, a boxed long or int zero, or Guid.Empty count as default; a zero of another
    /// numeric type, such as a short, does not.
    /// </summary>
    private static bool IsDefault(object? id)
    {
        return id == null || id.Equals(0L) || id.Equals(0) || id.Equals(Guid.Empty);
    }

    /// <summary>
    /// Removes the entity from tracking and unsubscribes it, then scans its non-public instance
    /// fields: observable collections lose their handler and values whose type has an interface
    /// carrying ComplexTypeAttribute are detached recursively. Unlike the tracking walk, GetFields
    /// here does not return private fields declared on base classes.
    /// </summary>
    private void Detach(EntityInfo entityInfo)
    {
        entities.Remove(entityInfo.Entity);
        entityInfo.ModifiedProperties.Clear();

        if (entityInfo.Entity is INotifyPropertyChanged notifyPropertyChanged)
        {
            notifyPropertyChanged.PropertyChanged -= Entity_PropertyChanged;
        }

        foreach (var field in entityInfo.Entity.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
        {
            var fieldValue = field.GetValue(entityInfo.Entity);
            if (fieldValue != null)
            {
                if (fieldValue is INotifyCollectionChanged collection)
                {
                    collection.CollectionChanged -= EntityCollection_CollectionChanged;
                }
                else if (fieldValue.GetType().GetInterfaces().Any(x => x.HasAttribute<ComplexTypeAttribute>()))
                {
                    Detach(Entity(fieldValue));
                }
            }
        }
    }

    /// <summary>
    /// An Added entity was never persisted, so deleting it just drops it. Any other entity stays
    /// tracked as Deleted; a Detached one is registered first, which throws if an equal but
    /// different instance is already tracked.
    /// </summary>
    private void DeleteEntity(EntityInfo entityInfo)
    {
        if (entityInfo.State == EntityState.Added)
        {
            entityInfo.SetState(EntityState.Detached);
            entities.Remove(entityInfo.Entity);
        }
        else
        {
            if (entityInfo.State == EntityState.Detached)
            {
                AddEntityInfoToTrackingList(entityInfo);
            }

            entityInfo.SetState(EntityState.Deleted);
        }
    }

    /// <summary>
    /// An equal key holding the same instance leaves the dictionary unchanged; an equal key holding
    /// another instance throws. Objects whose type the model does not list as entity or complex
    /// type are not added.
    /// </summary>
    private void AddEntityInfoToTrackingList(EntityInfo entityInfo)
    {
        if (entities.TryGetValue(entityInfo.Entity, out var existingEntityInfo))
        {
            if (existingEntityInfo.Entity != entityInfo.Entity)
            {
                throw new InvalidOperationException(Localizer.Localize("Another instance of the same entity is already tracked."));
            }
        }
        else if (ModelDescription.GetTypeKind(entityInfo.Entity.GetType()).IsIn(ModelTypeKind.Entity, ModelTypeKind.ComplexType))
        {
            entities.Add(entityInfo.Entity, entityInfo);
        }
    }

    /// <summary>
    /// Ignores senders that are not tracked. Only Unchanged becomes Modified, so Added and Deleted
    /// keep their state, but the property name is recorded in every case.
    /// </summary>
    private void Entity_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        ArgumentGuard.ThrowIfNull(sender, nameof(sender));
        if (entities.TryGetValue(sender, out var entityInfo))
        {
            if (entityInfo.State == EntityState.Unchanged)
            {
                entityInfo.SetState(EntityState.Modified);
            }

            entityInfo.ModifiedProperties.Add(e.PropertyName!);
        }
    }

    /// <summary>
    /// The sender must be registered through TrackList; an unregistered collection makes the
    /// dictionary lookup throw.
    /// </summary>
    private void EntityCollection_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        ArgumentGuard.ThrowIfNull(sender, nameof(sender));
        var (owningEntity, collectionPropertyName) = trackedCollections[(INotifyCollectionChanged)sender];
        var owningEntityType = owningEntity.GetType();
        var owningEntityInfo = Entity(owningEntity);
        // An Added owner is sent whole, so its collection edits are not recorded.
        if (owningEntityInfo.State == EntityState.Added)
        {
            return;
        }

        if (owningEntityInfo.State == EntityState.Unchanged)
        {
            owningEntityInfo.SetState(EntityState.Modified);
        }

        var backReferenceProperty = ModelDescription.GetBackReferenceProperty(owningEntityType, collectionPropertyName);
        var collectionUpdate = owningEntityInfo.ModifiedCollections.GetOrAddValue(collectionPropertyName, () => new CommitCollectionUpdate { PropertyPath = collectionPropertyName });
        // Changes are mirrored into the other side only when the back-reference property is a
        // collection; when there is no back-reference property the null-conditional reads below
        // yield null and nothing is mirrored.
        var hasBackReference = backReferenceProperty == null || backReferenceProperty.PropertyType.IsGenericCollection();
        if (e.OldItems != null)
        {
            foreach (var removedEntity in e.OldItems)
            {
                if (hasBackReference)
                {
                    if (backReferenceProperty?.GetValue(removedEntity) is IEditableCollection backReferenceCollection)
                    {
                        backReferenceCollection.Remove(owningEntity);
                    }
                }

                // An item with a filled id is recorded by id and cancels a pending add of that id;
                // an item without one is only taken back out of the pending new objects. Example:
                // adding the item with id 5 puts 5 in AddedIds, removing it again moves 5 to
                // RemovedIds.
                var removedEntityId = removedEntity.GetId();
                if (removedEntityId.IsIdFilled())
                {
                    collectionUpdate.RemovedIds.Add(removedEntityId!);
                    collectionUpdate.AddedIds.Remove(removedEntityId!);
                }
                else
                {
                    collectionUpdate.AddedObjects.Remove(removedEntity);
                }
            }
        }

        if (e.NewItems != null)
        {
            foreach (var newEntity in e.NewItems)
            {
                if (hasBackReference)
                {
                    if (backReferenceProperty?.GetValue(newEntity) is IEditableCollection backReferenceCollection && !backReferenceCollection.Contains(owningEntity))
                    {
                        backReferenceCollection.Add(owningEntity);
                    }
                }

                var newEntityId = newEntity.GetId();
                // Mirror of the removal path: a filled id cancels a pending removal of that id,
                // and an item without one is kept as a new object to send.
                if (newEntityId.IsIdFilled())
                {
                    collectionUpdate.AddedIds.Add(newEntityId!);
                    collectionUpdate.RemovedIds.Remove(newEntityId!);
                }
                else
                {
                    collectionUpdate.AddedObjects.Add(newEntity);
                }
            }
        }

        // A reset, as from Clear, carries no old items, so the owner is removed from the
        // back-reference collections of every tracked entity of the declaring type, pending edits
        // are dropped and IsCleared marks the whole collection as replaced.
        if (e.Action == NotifyCollectionChangedAction.Reset)
        {
            if (hasBackReference && backReferenceProperty != null)
            {
                foreach (var changeTrackerEntity in entities.Keys.Where(x => x.GetType().IsAssignableTo(backReferenceProperty.DeclaringType)))
                {
                    var backReferenceCollection = backReferenceProperty.GetValue(changeTrackerEntity) as IEditableCollection;
                    backReferenceCollection?.Remove(owningEntity);
                }
            }

            collectionUpdate.AddedObjects.Clear();
            collectionUpdate.AddedIds.Clear();
            collectionUpdate.RemovedIds.Clear();
            collectionUpdate.IsCleared = true;
        }
    }

    /// <summary>
    /// Copies non-public fields from a freshly loaded source into the tracked target of the same
    /// entity. The visited set stops cycles in the graph.
    /// </summary>
    private void AssignFieldValues(object target, object source, HashSet<object> visitedObjects, bool reload)
    {
        if (!visitedObjects.Add(target))
        {
            return;
        }

        const BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.NonPublic;
        var fields = target.GetType().GetFieldsIncludingBaseClasses(bindingFlags);
        foreach (var field in fields)
        {
            // Event delegates and the injected lazy loader belong to the tracked instance and are
            // never copied.
            if (typeof(Delegate).IsAssignableFrom(field.FieldType) || field.FieldType == typeof(ILazyLoader))
            {
                continue;
            }

            var value = field.GetValue(source);
            var kind = ModelDescription.GetTypeKind(field.FieldType);
            switch (kind)
            {
                case ModelTypeKind.Entity or ModelTypeKind.ComplexType:
                    if (value != null)
                    {
                        // Resolving first makes the target point at the tracked instance rather
                        // than the loaded copy.
                        value = ResolveEntity(value, EntityState.Unchanged, reload, visitedObjects).Entity;
                    }

                    var currentValue = field.GetValue(target);
                    if (reload)
                    {
                        // Don't update properties that are lazily loaded but already loaded, because they may have unsaved changes.
                        if (currentValue != null && currentValue.TryGetId(out var currentId))
                        {
                            // Reads the source's id field that corresponds to this reference
                            // field, found on the declaring type; if there is no such field the id
                            // is null and the reference is overwritten.
                            var sourceId = field.DeclaringType!.GetField(IdAccess.GetCorrespondingIdMemberName(field.Name), BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(source);
                            if (Equals(currentId, sourceId))
                            {
                                continue;
                            }
                        }

                        field.SetValue(target, value);
                    }
                    else if (currentValue == null)
                    {
                        field.SetValue(target, value);
                    }

                    break;

                case ModelTypeKind.Collection:
                    var targetValue = field.GetValue(target) as IList;
                    // Outside a reload, a collection is only filled when the target has none and
                    // the source has one.
                    if (!reload && (value == null || targetValue != null))
                    {
                        continue;
                    }

                    if (targetValue is INotifyCollectionChanged collection && value is IEnumerable enumerable)
                    {
                        // The handler is detached while the collection is refilled, so loading is
                        // not recorded as user edits.
                        collection.CollectionChanged -= EntityCollection_CollectionChanged;
                        targetValue.Clear();
                        foreach (var entityFromCollection in enumerable)
                        {
                            if (entityFromCollection != null)
                            {
                                targetValue.Add(ResolveEntity(entityFromCollection, EntityState.Unchanged, reload, visitedObjects).Entity);
                            }
                        }

                        collection.CollectionChanged += EntityCollection_CollectionChanged;
                    }
                    else
                    {
                        field.SetValue(target, value);
                    }

                    break;

                // Scalars change only on reload; a plain materialization keeps the tracked
                // instance's values, which may hold unsaved edits.
                case ModelTypeKind.Scalar:
                    if (reload)
                    {
                        field.SetValue(target, value);
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Registers an entity and, when trackGraph is set, its whole reachable graph. A default id
    /// forces Added whatever state was requested, e.g. Modified with an id of 0 becomes Added.
    /// </summary>
    private void AddToChangeTracking(EntityInfo entityInfo, EntityState state, bool trackGraph, HashSet<object> visitedObjects)
    {
        if (!visitedObjects.Add(entityInfo.Entity))
        {
            return;
        }

        var correctedState = entityInfo.Entity.TryGetId(out var entityId) && IsDefault(entityId) ? EntityState.Added : state;
        var entity = entityInfo.Entity;
        AddEntityInfoToTrackingList(entityInfo);
        entityInfo.SetState(correctedState);
        const BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.NonPublic;
        var fields = entity.GetType().GetFieldsIncludingBaseClasses(bindingFlags);
        foreach (var field in fields)
        {
            if (typeof(Delegate).IsAssignableFrom(field.FieldType))
            {
                continue;
            }

            // Lazy loader fields get this tracker's loader injected so navigation properties can
            // load on access.
            if (field.FieldType == typeof(ILazyLoader))
            {
                field.SetValue(entity, remoteLazyLoader);
                continue;
            }

            var fieldValue = field.GetValue(entity);
            if (fieldValue == null)
            {
                continue;
            }

            // Only a field named exactly "id" is taken as the key; Added entities are kept out of
            // the id cache because default ids would collide.
            if (field.Name == "id")
            {
                if (correctedState != EntityState.Added)
                {
                    // Register entity in id cache with all its base types.
                    for (var type = entity.GetType(); type != typeof(object); type = type.BaseType)
                    {
                        entitiesByIdCache[(type, fieldValue)] = entity;
                    }
                }
            }
            else if (trackGraph)
            {
                var graphHasChanges = TrackField(entityInfo, state, correctedState, entity, field, fieldValue, visitedObjects);
                // A referenced entity or collection item that is not Unchanged upgrades an
                // Unchanged owner to Modified.
                if (correctedState == EntityState.Unchanged && graphHasChanges)
                {
                    correctedState = EntityState.Modified;
                    entityInfo.SetState(correctedState);
                }
            }
        }

        // Uses the requested state, not the corrected one: an explicit Modified marks every public
        // property except Id, so all values are sent.
        if (state == EntityState.Modified)
        {
            const string idPropertyName = "Id";
            entityInfo.ModifiedProperties.AddRange(entity.GetType().GetProperties().Select(x => x.Name).Where(x => x != idPropertyName));
        }

        // Entities requested as Added are not subscribed; ResetEntities subscribes them later.
        if (state != EntityState.Added)
        {
            if (entity is INotifyPropertyChanged observable)
            {
                observable.PropertyChanged -= Entity_PropertyChanged;
                observable.PropertyChanged += Entity_PropertyChanged;
            }
        }
    }

    /// <summary>
    /// Tracks one field value of an entity and reports whether a referenced entity or collection
    /// item is in a state other than Unchanged; complex-type fields never report changes.
    /// </summary>
    private bool TrackField(EntityInfo entityInfo, EntityState state, EntityState correctedState, object entity, FieldInfo field, object fieldValue, HashSet<object> visitedObjects)
    {
        var graphHasChanges = false;
        var kind = remoteContext.ChangeTracker.ModelDescription.GetTypeKind(field.FieldType);
        switch (kind)
        {
            case ModelTypeKind.ComplexType:
            {
                var resolvedEntity = ResolveEntity(fieldValue, state, false, visitedObjects).Entity;
                var complexTypeEntityInfo = Entity(resolvedEntity);
                complexTypeEntityInfo.Owner = entityInfo;
                // The owner path is the field name with its first letter upper-cased, e.g.
                // "address" becomes "Address"; the complex value always takes its owner's
                // corrected state.
                complexTypeEntityInfo.OwnerPath = char.ToUpperInvariant(field.Name[0]) + field.Name[1..];
                complexTypeEntityInfo.SetState(correctedState);
                break;
            }

            case ModelTypeKind.Entity:
            {
                var referencedEntityInfo = ResolveEntity(fieldValue, state, false, visitedObjects);
                if (!graphHasChanges && referencedEntityInfo.State != EntityState.Unchanged)
                {
                    graphHasChanges = true;
                }

                // When resolution returned an already tracked instance, the field is repointed to
                // it so the graph holds one instance per entity.
                if (referencedEntityInfo.Entity != fieldValue)
                {
                    field.SetValue(entity, referencedEntityInfo.Entity);
                }

                break;
            }

            case ModelTypeKind.Collection:
            {
                // Iterates a snapshot so that replacing elements in the live list does not disturb
                // the loop; replacement happens only when the value implements IList.
                var enumerable = ((IEnumerable<object>)fieldValue).ToList();
                for (var index = 0; index < enumerable.Count; index++)
                {
                    var entityFromCollection = enumerable[index];
                    if (entityFromCollection != null)
                    {
                        var referencedEntityInfo = ResolveEntity(entityFromCollection, state, false, visitedObjects);
                        if (!graphHasChanges && referencedEntityInfo.State != EntityState.Unchanged)
                        {
                            graphHasChanges = true;
                        }

                        if (fieldValue is IList list && referencedEntityInfo.Entity != entityFromCollection)
                        {
                            list[index] = referencedEntityInfo.Entity;
                        }
                    }
                }

                if (fieldValue is INotifyCollectionChanged collection)
                {
                    var collectionPropertyName = char.ToUpperInvariant(field.Name[0]) + field.Name[1..];
                    TrackList(collection, entity, collectionPropertyName);
                }

                break;
            }
        }

        return graphHasChanges;
    }

    /// <summary>
    /// An object equal to a tracked entry is merged into that entry, so the returned info's Entity
    /// may be another instance than the argument. An unknown object is tracked together with its
    /// graph and may end up Added when its id is default.
    /// </summary>
    private EntityInfo ResolveEntity(object entity, EntityState state, bool reload, HashSet<object> visitedObjects)
    {
        if (entities.TryGetValue(entity, out var entityInfo))
        {
            AssignFieldValues(entityInfo.Entity, entity, visitedObjects, reload);
            return entityInfo;
        }
        
        entityInfo = new EntityInfo(entity, state, remoteContext);
        AddToChangeTracking(entityInfo, state, true, visitedObjects);
        return entityInfo;
    }
}
