using Evvovio.Core;
using Evvovio.Data.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvovio.Data
{
    /// <summary>
    /// Property adds access to <see cref="DataContext"/> to the <see cref="EventArgs">framework type</see>.
    /// </summary>
    public class SaveEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of <see cref="SaveEventArgs"/> class.
        /// </summary>
        /// <param name="dataContext">The data context.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="dataContext" /> is <see langword="null"/>.
        /// </exception>
        public SaveEventArgs(IDataContext dataContext)
        {
            ArgumentGuard.ThrowIfNull(dataContext, nameof(dataContext));
            DataContext = dataContext;

            // Entries are sorted once, at construction; states other than New, Deleted and
            // Modified are left out, and later tracker changes are not reflected.
            foreach (var entityInfo in dataContext.ChangeTracker.Entities)
            {
                switch (entityInfo.State)
                {
                    case EntityState.New:
                        CreatedEntities.Add(entityInfo);
                        break;
                    case EntityState.Deleted:
                        DeletedEntities.Add(entityInfo);
                        break;
                    case EntityState.Modified:
                        ModifiedEntities.Add(entityInfo);
                        break;
                }
            }

            // Deferred so the owner walk and its database lookups run only if
            // LogicalModifiedObjects is read, and then only once.
            logicalModifiedEntities = new Lazy<IEnumerable<object>>(CollectLogicalModifiedObjects);
        }

        /// <summary>
        /// Gets the data context.
        /// </summary>
        /// <value>The data context.</value>
        public IDataContext DataContext { get; }

        /// <summary>
        /// Gets the ICollection&lt;<see cref="IEntityInfo"/>&gt; of created entities.
        /// </summary>
        public ICollection<IEntityInfo> CreatedEntities { get; } = new List<IEntityInfo>();

        /// <summary>
        /// Gets the ICollection&lt;<see cref="IEntityInfo"/>&gt; of modified entities.
        /// </summary>
        public ICollection<IEntityInfo> ModifiedEntities { get; } = new List<IEntityInfo>();

        /// <summary>
        /// Gets the ICollection&lt;<see cref="IEntityInfo"/>&gt; of deleted entities.
        /// </summary>
        public ICollection<IEntityInfo> DeletedEntities { get; } = new List<IEntityInfo>();

        /// <summary>
        /// Gets the ICollection of created entities.
        /// </summary>
        public IEnumerable<object> CreatedObjects => CreatedEntities.Select(x => x.Entity);

        /// <summary>
        /// Gets the ICollection of modified entities.
        /// </summary>
        public IEnumerable<object> ModifiedObjects => ModifiedEntities.Select(x => x.Entity);

        /// <summary>
        /// Gets the ICollection of deleted entities.
        /// </summary>
        public IEnumerable<object> DeletedObjects => DeletedEntities.Select(x => x.Entity);

        /// <summary>
        /// Gets all entities that are not new but have changed content, because they
        /// own entities that are new or have changed content.
        /// </summary>
        public IEnumerable<object> LogicalModifiedObjects => logicalModifiedEntities.Value;

        private IEnumerable<object> CollectLogicalModifiedObjects()
        {
            // A set, so an entity reached through several owners or lists is counted once.
            var logicalModifiedEntities = new HashSet<object>(ModifiedObjects);

            CreatedObjects.AddEntitiesAndOwners(logicalModifiedEntities, DataContext);
            ModifiedObjects.AddEntitiesAndOwners(logicalModifiedEntities, DataContext);
            DeletedObjects.AddEntitiesAndOwners(logicalModifiedEntities, DataContext);

            // For a modified entity, both the owner it left and its current owners count as
            // changed.
            foreach (var entityInfo in ModifiedEntities)
            {
                MarkOldOwnersAsModified(logicalModifiedEntities, entityInfo);
                entityInfo.GetOwnerEntities().AddEntitiesAndOwners(logicalModifiedEntities, DataContext);
            }

            // The collection indices of new or deleted objects have not been touched by the EF,
            // so, when they are owned, they should not be exposed as as owned by a modified owner.
            logicalModifiedEntities.ExceptWith(CreatedObjects);
            // Removed last, after every owner walk, so a new or deleted entity added as some other
            // entity's owner is still dropped.
            logicalModifiedEntities.ExceptWith(DeletedObjects);

            return logicalModifiedEntities;
        }

        private readonly Lazy<IEnumerable<object>> logicalModifiedEntities;

        /// <summary>
        /// Adds the owner an entity had before this save when its owner id was changed, so the
        /// owner it left also counts as changed.
        /// </summary>
        private void MarkOldOwnersAsModified(HashSet<object> modifiedEntites, IEntityInfo entityInfo)
        {
            // Without tracked original values the earlier owner id cannot be read, so nothing is
            // added.
            if (!entityInfo.SupportsOriginalValue)
            {
                return;
            }

            var ownerProperty = entityInfo.Entity.GetOwnerProperty();
            if (ownerProperty == null) { return; }

            // The owner id property is found by name from the owner property; if the entity has no
            // such property, nothing is added.
            var ownerIdMemberName = IdAccess.GetCorrespondingIdMemberName(ownerProperty.Name);
            var ownerIdProperty = entityInfo.Entity.GetType().GetProperty(ownerIdMemberName);
            if (ownerIdProperty != null)
            {
                var originalOwnerId = entityInfo.EntityOriginalValue(ownerIdProperty.Name);
                // An original id that is not filled means there was no earlier owner to mark.
                if (IdAccess.IsIdFilled(originalOwnerId))
                {
                    var currentOwnerId = ownerIdProperty.GetValue(entityInfo.Entity);
                    if (!Equals(originalOwnerId, currentOwnerId))
                    {
                        var originalOwner = DataContext.FindById(originalOwnerId, ownerProperty.PropertyType);
                        // The earlier owner may no longer be found, for example if it has been
                        // deleted; then nothing is added.
                        if (originalOwner != null)
                        {
                            modifiedEntites.Add(originalOwner);
                        }
                    }
                }
            }
        }
    }
}
