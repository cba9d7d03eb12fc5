namespace Evvovio.Data.Remote
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using Evvovio.CodeGeneration;
    using Evvovio.Core;
    using Evvovio.Core.Extensions;

    /// <summary>
    /// Loads a navigation of a tracked entity from the server when it is first read. The loaded
    /// value is written into the property's backing field, so the entity does not count as modified.
    /// </summary>
    /// <inheritdoc />
    internal sealed class RemoteLazyLoader : ILazyLoader
    {
        /// <summary>
        /// The generic lazy load of the handler.
        /// </summary>
        private static readonly MethodInfo LazyLoadMethod = typeof(IRemoteCrudHandler).GetMethod(nameof(IRemoteCrudHandler.LazyLoadAsync));

        /// <summary>
        /// The remote context.
        /// </summary>
        private readonly RemoteContext remoteContext;

        /// <summary>
        /// The change tracker.
        /// </summary>
        private readonly RemoteChangeTracker changeTracker;

        /// <summary>
        /// The collections per entity that were loaded or found empty.
        /// </summary>
        private readonly ConditionalWeakTable<object, HashSet<string>> loadedCollections = new();

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteLazyLoader" /> class.
        /// </summary>
        /// <param name="remoteContext">The remote context.</param>
        /// <param name="changeTracker">The change tracker.</param>
        public RemoteLazyLoader(RemoteContext remoteContext, RemoteChangeTracker changeTracker)
        {
            this.remoteContext = remoteContext;
            this.changeTracker = changeTracker;
        }

        /// <inheritdoc />
        public void Load(object entity, [CallerMemberName] string navigationName = "")
        {
            var field = entity.GetType().GetFieldsIncludingBaseClasses(BindingFlags.Instance | BindingFlags.NonPublic).FirstOrDefault(x => x.Name == navigationName.ToCamelCase());
            // A collection is never null (the server sends one it did not load as an empty list), so an
            // empty one is loaded once.
            var isUnloaded = field != null && (field.GetValue(entity) is ICollection collection
                ? collection.Count == 0 && this.loadedCollections.GetOrCreateValue(entity).Add(navigationName)
                : field.GetValue(entity) == null);
            // An entity not yet saved has nothing on the server to load.
            if (!this.changeTracker.IsLazyLoadingEnabled || !isUnloaded || !IdAccess.TryGetId(entity, out var ownerId) || !ownerId.IsIdFilled())
            {
                return;
            }

            var id = entity.GetType().GetFieldsIncludingBaseClasses(BindingFlags.Instance | BindingFlags.NonPublic).FirstOrDefault(x => x.Name == field.Name + IdAccess.IdName)?.GetValue(entity);
            // A reference without a foreign id points to nothing.
            if (id == null && this.changeTracker.ModelDescription.GetTypeKind(field.FieldType) != ModelTypeKind.Collection)
            {
                return;
            }

            var propertyType = entity.GetType().GetProperty(navigationName)!.PropertyType;
            var task = (Task)LazyLoadMethod.MakeGenericMethod(propertyType).Invoke(this.remoteContext.CrudHandler, new[] { entity.GetType().Name, navigationName, ownerId, id });
            var value = task.AwaitAndGetResultIfAwaitable().GetAwaiter().GetResult();
            if (value == null)
            {
                return;
            }

            if (this.changeTracker.ModelDescription.GetTypeKind(field.FieldType) == ModelTypeKind.Collection)
            {
                var loaded = (IList)Activator.CreateInstance(field.FieldType.IsInterface ? value.GetType() : field.FieldType);
                foreach (var item in this.changeTracker.MaterializeEntities((IEnumerable)value))
                {
                    loaded.Add(item);
                }

                field.SetValue(entity, loaded);
                if (loaded is INotifyCollectionChanged notifyCollectionChanged)
                {
                    this.changeTracker.TrackList(notifyCollectionChanged, entity, navigationName);
                }
            }
            else
            {
                field.SetValue(entity, this.changeTracker.MaterializeEntities(new[] { value }).Cast<object>().Single());
            }
        }
    }
}
