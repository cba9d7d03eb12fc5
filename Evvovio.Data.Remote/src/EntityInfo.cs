namespace Evvovio.Data.Remote
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using Evvovio.Core;
    using Evvovio.Core.Extensions;
    using Evvovio.CodeGeneration;
    using Evvovio.Core.Localization;
    using Evvovio.Data.Extensions;

    /// <summary>
    /// Entity info implementation. Since <see cref="object.GetHashCode"/> and <see cref="object.Equals(object)"/> is used for tracking inside <see cref="DataContext"/> we don't override these.
    /// </summary>
    /// <inheritdoc cref="IEntityInfo"/>
    public sealed class EntityInfo : IEntityInfo
    {
        /// <summary>
        /// The localizer instance.
        /// </summary>
        private static readonly ILocalizationService Localizer = Data.Remote.Localizer.Instance;

        /// <summary>
        /// The remote data context.
        /// </summary>
        private readonly RemoteContext remoteContext;

        /// <summary>
        /// The state.
        /// </summary>
        private EntityState state;

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityInfo" /> class.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="state">The state.</param>
        /// <param name="remoteContext">The data context.</param>
        internal EntityInfo(object entity, EntityState state, RemoteContext remoteContext)
        {
            this.Entity = entity;
            this.state = state;
            this.remoteContext = remoteContext;
        }

        /// <inheritdoc />
        public object Entity { get; private set; }

        /// <inheritdoc />
        public bool SupportsOriginalValue => false;

        /// <inheritdoc />
        public EntityState State
        {
            get
            {
                return this.state;
            }

            set
            {
                if (this.state != value)
                {
                    this.remoteContext.ChangeTracker.SetState(this, value, false);
                }
            }
        }

        /// <inheritdoc />
        IEntityInfo IEntityInfo.Owner => this.Owner;

        /// <summary>
        /// Gets or sets the parent entity.
        /// </summary>
        /// <value>
        /// The owner.
        /// </value>
        internal EntityInfo Owner { get; set; }

        /// <summary>
        /// Gets or sets the owner path. This path describes how to get from the <see cref="Owner"/> to <see cref="Entity"/>.
        /// </summary>
        /// <value>
        /// The owner path.
        /// </value>
        internal string OwnerPath { get; set; }

        /// <summary>
        /// Gets the modified properties.
        /// </summary>
        /// <value>
        /// The modified properties.
        /// </value>
        internal HashSet<string> ModifiedProperties { get; } = new HashSet<string>();

        /// <summary>
        /// Gets the modified collections.
        /// </summary>
        /// <value>
        /// The modified collections.
        /// </value>
        internal Dictionary<string, CommitCollectionUpdate> ModifiedCollections { get; } = new Dictionary<string, CommitCollectionUpdate>();

        /// <inheritdoc />
        public object EntityOriginalValue(string propertyName) => throw new NotSupportedException();

        /// <inheritdoc />
        public bool IsLoaded<T>(Expression<Func<T, object>> propertyExpression)
        {
            ArgumentGuard.ThrowIfNull(propertyExpression, nameof(propertyExpression));

            // Only a plain member access body is accepted; a body wrapped in a conversion, such as
            // a boxed value type cast to object, makes this cast throw.
            var memberExpression = (MemberExpression)propertyExpression.Body;

            return this.IsLoaded(memberExpression.Member.Name);
        }

        /// <inheritdoc />
        public bool IsLoaded(string propertyName)
        {
            // The loaded state is read from a private backing field whose name is the camel-cased
            // property name.
            var fieldName = propertyName.ToCamelCase();
            var fieldInfo = this.Entity.GetType().GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
            if (fieldInfo == null)
            {
                throw new ArgumentException($"Field {fieldName} not found.");
            }

            var value = fieldInfo.GetValue(this.Entity);
            // A non-null backing field means the value is already present locally.
            if (value != null)
            {
                return true;
            }

            // A null reference that is not a collection still counts as loaded when its target,
            // found by the stored id, is already cached in the change tracker. A null collection
            // counts as not loaded.
            if (!fieldInfo.FieldType.IsGenericCollection() && this.IsInChangeTracker(fieldInfo))
            {
                return true;
            }

            return false;
        }

        /// <inheritdoc />
        public async Task ReloadAsync(bool loadWithOwnedObjects = true, CancellationToken cancellationToken = default)
        {
            // The reloading flag is set for the whole reload, both the synchronous and the awaited
            // branch, and is reset on exit even if an exception is thrown.
            using (new TemporaryValueChange(delegate { this.remoteContext.ChangeTracker.IsReloading = true; }, delegate { this.remoteContext.ChangeTracker.IsReloading = false; }))
            {
                var entityType = this.Entity.GetType();
                // The entity must have an interface named "I" plus its type name; queries are
                // built against that interface, not the concrete type.
                var entityInterface = this.Entity.GetType().GetInterface("I" + entityType.Name);

                if (entityInterface == null)
                {
                    throw new InvalidOperationException(Localizer.Localize("No interface found for '{0}'.", this.Entity.GetType()));
                }

                if (loadWithOwnedObjects)
                {
                    // Only owned properties that are loaded now are loaded again, so a reload does
                    // not widen the loaded graph. This branch is not awaited.
                    this.remoteContext.LoadWith(this.Entity.GetId(), entityInterface, entityInterface.GetOwnedProperties().Where(p => this.IsLoaded(p.Name)).Select(prop => prop.Name).ToArray());
                }
                else
                {
                    await this.remoteContext.FindByIdAsync(this.Entity.GetId(), entityInterface, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Sets the state of the tracking.
        /// </summary>
        /// <param name="state">The state.</param>
        internal void SetState(EntityState state)
        {
            this.state = state;
        }

        /// <summary>
        /// Requires a private field named after the reference field with "Id" appended, and it must
        /// hold a value; otherwise this throws instead of returning false.
        /// </summary>
        internal bool IsInChangeTracker(FieldInfo field)
        {
            var idField = this.Entity.GetType().GetField(field.Name + "Id", BindingFlags.Instance | BindingFlags.NonPublic);
            if (idField == null)
            {
                throw new InvalidOperationException(Localizer.Localize("ID field not found for '{0}'.", field.Name));
            }

            var id = idField.GetValue(this.Entity);
            if (id == null)
            {
                throw new InvalidOperationException(Localizer.Localize("ID field for '{0}' does not have a value.", field.Name));
            }

            // The cache lookup is non-public and generic, so it is reached through reflection and
            // closed over the field type.
            var tryGetEntityFromCacheMethod = typeof(RemoteChangeTracker).GetMethod("TryGetEntityFromCache", BindingFlags.Instance | BindingFlags.NonPublic);
            if (tryGetEntityFromCacheMethod == null)
            {
                throw new InvalidOperationException(Localizer.Localize("{0} method not found.", "TryGetEntityFromCache"));
            }

            var tryGetEntityOfFieldTypeMethod = tryGetEntityFromCacheMethod.MakeGenericMethod(field.FieldType);

            // The second slot receives the out value. It starts as a non-null placeholder, so the
            // result is true only if the call writes something non-null back.
            var parameters = new object[] { id, new object() };
            tryGetEntityOfFieldTypeMethod.Invoke(this.remoteContext.ChangeTracker, parameters);

            return parameters[1] != null;
        }
    }
}
