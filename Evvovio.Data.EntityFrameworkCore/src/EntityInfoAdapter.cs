using System.Linq.Expressions;
using System.Reflection;
using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;
using Evvovio.Data.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Evvovio.Data.EntityFrameworkCore
{
    /// <summary>
    /// Exposes an EF change-tracker entry as the application's entity info, converting between the
    /// two state enums.
    /// </summary>
    internal class EntityInfoAdapter : IEntityInfo
    {
        /// <summary>
        /// The localization service.
        /// </summary>
        private static readonly ILocalizationService Localizer = Data.EntityFrameworkCore.Localizer.Instance;

        /// <summary>
        /// The entry.
        /// </summary>
        private readonly EntityEntry entry;

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityInfoAdapter"/> class.
        /// </summary>
        /// <param name="entry">The <see cref="EntityEntry"/>.</param>
        public EntityInfoAdapter(EntityEntry entry)
            => this.entry = entry;

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public EntityState State
        {
            get
            {
                // The states are mapped by name, so adding a state on either side needs a new arm
                // here and in the setter.
                return entry.State switch
                {
                    Microsoft.EntityFrameworkCore.EntityState.Added => Evvovio.Data.EntityState.Added,
                    Microsoft.EntityFrameworkCore.EntityState.Deleted => Evvovio.Data.EntityState.Deleted,
                    Microsoft.EntityFrameworkCore.EntityState.Detached => Evvovio.Data.EntityState.Detached,
                    Microsoft.EntityFrameworkCore.EntityState.Modified => Evvovio.Data.EntityState.Modified,
                    Microsoft.EntityFrameworkCore.EntityState.Unchanged => Evvovio.Data.EntityState.Unchanged,
                    _ => throw new NotSupportedException(Localizer.Localize("Unknown entity state {0}", entry.State))
                };
            }

            set
            {
                entry.State = value switch
                {
                    Evvovio.Data.EntityState.Added => Microsoft.EntityFrameworkCore.EntityState.Added,
                    Evvovio.Data.EntityState.Deleted => Microsoft.EntityFrameworkCore.EntityState.Deleted,
                    Evvovio.Data.EntityState.Detached => Microsoft.EntityFrameworkCore.EntityState.Detached,
                    Evvovio.Data.EntityState.Modified => Microsoft.EntityFrameworkCore.EntityState.Modified,
                    Evvovio.Data.EntityState.Unchanged => Microsoft.EntityFrameworkCore.EntityState.Unchanged,
                    _ => throw new NotSupportedException(Localizer.Localize("Unknown entity state {0}", value))
                };
            }
        }

        /// <summary>
        /// Gets the entity.
        /// </summary>
        /// <value>
        /// The entity.
        /// </value>
        public object Entity => entry.Entity;

        /// <summary>
        /// Gets the owner.
        /// </summary>
        /// <value>
        /// The owner.
        /// </value>
        public IEntityInfo? Owner
        {
            get
            {
                // Find ownership.
                var ownership = entry.Metadata.FindOwnership();

                if (ownership is null)
                {
                    // Then this has no owner.
                    return null;
                }

                // Get the id.
                var parentId = entry.CurrentValues[entry.CurrentValues.Properties.First(x => x.FieldInfo == null)];

                // Find owner entry.
                var ownerEntry = entry.Context.ChangeTracker.Entries().FirstOrDefault(x => ownership.PrincipalEntityType.IsAssignableFrom(x.Metadata) &&
                    Equals(x.Entity.GetId(), parentId));

                if (ownerEntry is null)
                {
                    return null;
                }

                return new EntityInfoAdapter(ownerEntry);
            }
        }

        /// <summary>
        ///     Gets a value indicating if original value can be accessed.
        /// </summary>
        public bool SupportsOriginalValue => true;

        /// <summary>
        ///     Gets the original value.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>Returns the value.</returns>
        public object? EntityOriginalValue(string propertyName)
            => entry.Property(propertyName)?.OriginalValue;

        /// <summary>
        /// Determines whether the specified property expression is loaded.
        /// </summary>
        /// <typeparam name="T">The class type.</typeparam>
        /// <param name="propertyExpression">The property expression.</param>
        /// <returns><c>true</c> if the specified property expression is loaded; otherwise, <c>false</c>.</returns>
        /// <exception cref="ArgumentNullException">propertyExpression.</exception>
        public bool IsLoaded<T>(Expression<Func<T, object>> propertyExpression)
        {
            ArgumentGuard.ThrowIfNull(propertyExpression, nameof(propertyExpression));

            // Only a direct member access is accepted; a body wrapped in a Convert node, as with
            // value types boxed to object, makes this cast throw.
            var memberExpression = (MemberExpression)propertyExpression.Body;
            return entry.Context.Entry(Entity).Navigation(memberExpression.Member.Name).IsLoaded;
        }

        /// <summary>
        /// Reloads entity.
        /// </summary>
        /// <param name="loadWithOwnedObjects">If set to <c>true</c> load with owned objects.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public async Task ReloadAsync(bool loadWithOwnedObjects = true, CancellationToken cancellationToken = default)
        {
            // The entity itself is reloaded first so that navigations reflect the database values
            // before the owned objects are walked.
            await entry.ReloadAsync(cancellationToken).ConfigureAwait(false);

            if (!loadWithOwnedObjects)
            {
                return;
            }

            IDataContext context = (IDataContext)entry.Context;

            // Select all properties that are marked with owned attribute.
            var ownedProperties = Entity.GetType().GetOwnedProperties().Where(p => entry.Navigation(p.Name).IsLoaded);
            foreach (PropertyInfo ownedProperty in ownedProperties)
            {
                switch (entry.Navigation(ownedProperty.Name))
                {
                    case CollectionEntry collectionEntry:
                        // continue skips to the next owned property.
                        if (collectionEntry.CurrentValue == null) continue;
                        // The collection is copied first because a reload can change the
                        // collection while it is being enumerated.
                        foreach (var owned in collectionEntry.CurrentValue.Cast<object>().ToList())
                        {
                            await context.ChangeTracker.Entity(owned).ReloadAsync(loadWithOwnedObjects, cancellationToken).ConfigureAwait(true);
                        }

                        break;
                    case ReferenceEntry referenceEntry:
                        if (referenceEntry.TargetEntry is null) continue;
                        await context.ChangeTracker.Entity(referenceEntry.TargetEntry.Entity).ReloadAsync(loadWithOwnedObjects, cancellationToken).ConfigureAwait(false);
                        break;
                    default:
                        throw new InvalidOperationException(Localizer.Localize("This should not happen. Navigation happens either in reference or collection form."));
                }
            }
        }
    }
}
