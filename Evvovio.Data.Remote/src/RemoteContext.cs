namespace Evvovio.Data.Remote
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using Evvovio.Core;
    using Evvovio.Core.Extensions;
    using Evvovio.Core.Localization;
    using Evvovio.Data.TypeMapping;

    /// <summary>
    /// A data context that queries and saves through an <see cref="IRemoteCrudHandler"/>. Entities
    /// are tracked by the <see cref="RemoteChangeTracker"/>; saving sends their changes as one
    /// <see cref="CommitData"/>.
    /// </summary>
    /// <inheritdoc />
    public class RemoteContext : IDataContext
    {
        /// <summary>
        /// The localizer instance.
        /// </summary>
        private static readonly ILocalizationService Localizer = Data.Remote.Localizer.Instance;

        /// <summary>
        /// The generic FindByIdAsync, for the calls by type.
        /// </summary>
        private static readonly MethodInfo FindByIdAsyncMethod = typeof(RemoteContext).GetMethods().Single(x => x.Name == nameof(FindByIdAsync) && x.IsGenericMethod);

        /// <summary>
        /// The generic Query, for the call by type.
        /// </summary>
        private static readonly MethodInfo QueryMethod = typeof(RemoteContext).GetMethods().Single(x => x.Name == nameof(Query) && x.IsGenericMethod);

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteContext" /> class.
        /// </summary>
        /// <param name="typeMapping">The type mapping.</param>
        /// <param name="crudHandler">The handler that talks to the server.</param>
        /// <param name="modelDescription">The model description.</param>
        /// <param name="entityCache">The entity cache, if any.</param>
        public RemoteContext(ITypeMapping typeMapping, IRemoteCrudHandler crudHandler, RemoteModelDescription modelDescription, IEntityCache entityCache)
        {
            ArgumentGuard.ThrowIfNull(typeMapping, nameof(typeMapping));
            ArgumentGuard.ThrowIfNull(crudHandler, nameof(crudHandler));
            ArgumentGuard.ThrowIfNull(modelDescription, nameof(modelDescription));

            this.TypeMapping = typeMapping;
            this.CrudHandler = crudHandler;
            this.ChangeTracker = new RemoteChangeTracker(this, modelDescription, entityCache);
        }

        /// <inheritdoc />
        public event EventHandler<BeforeSaveEventArgs> Saving;

        /// <inheritdoc />
        public event EventHandler<SaveEventArgs> Saved;

        /// <summary>
        /// Gets the change tracker.
        /// </summary>
        public RemoteChangeTracker ChangeTracker { get; }

        /// <inheritdoc />
        IChangeTracker IDataContext.ChangeTracker => this.ChangeTracker;

        /// <summary>
        /// Gets the type mapping.
        /// </summary>
        public ITypeMapping TypeMapping { get; }

        /// <summary>
        /// Gets the handler that talks to the server.
        /// </summary>
        internal IRemoteCrudHandler CrudHandler { get; }

        /// <inheritdoc />
        public void Add(object entity)
        {
            ArgumentGuard.ThrowIfNull(entity, nameof(entity));
            this.ChangeTracker.SetState(entity, EntityState.Added, true);
        }

        /// <inheritdoc />
        public void Attach(object entity)
        {
            ArgumentGuard.ThrowIfNull(entity, nameof(entity));
            this.ChangeTracker.SetState(entity, EntityState.Unchanged, true);
        }

        /// <inheritdoc />
        public void Update(object entity)
        {
            ArgumentGuard.ThrowIfNull(entity, nameof(entity));
            this.ChangeTracker.SetState(entity, EntityState.Modified, true);
        }

        /// <inheritdoc />
        public void UpdateRange(IEnumerable entities)
        {
            ArgumentGuard.ThrowIfNull(entities, nameof(entities));
            foreach (var entity in entities)
            {
                this.Update(entity);
            }
        }

        /// <inheritdoc />
        public void Delete(object entity)
        {
            ArgumentGuard.ThrowIfNull(entity, nameof(entity));
            this.ChangeTracker.SetState(entity, EntityState.Deleted, false);
        }

        /// <inheritdoc />
        public void DeleteRange(IQueryable entities)
        {
            ArgumentGuard.ThrowIfNull(entities, nameof(entities));
            foreach (var entity in entities)
            {
                this.Delete(entity);
            }
        }

        /// <inheritdoc />
        public T Create<T>()
        {
            var entity = this.CreateDetached<T>();
            this.Add(entity);
            return entity;
        }

        /// <inheritdoc />
        public T CreateDetached<T>()
        {
            return (T)Activator.CreateInstance(this.TypeMapping.GetConcreteType(typeof(T)));
        }

        /// <inheritdoc />
        public T FindById<T>(object id)
            where T : class
        {
            return this.FindByIdAsync<T>(id).GetAwaiter().GetResult();
        }

        /// <inheritdoc />
        public object FindById(object id, Type type)
        {
            return this.FindByIdAsync(id, type).GetAwaiter().GetResult();
        }

        /// <inheritdoc />
        public async Task<T> FindByIdAsync<T>(object id, CancellationToken cancellationToken = default)
            where T : class
        {
            // An entity already tracked is taken from the tracker without asking the server.
            if (this.ChangeTracker.TryFindEntity<T>(id, out var entity))
            {
                return (T)entity;
            }

            var query = this.Query<T>().Where(ExpressionBuilder.BuildCompareLamdba<T>(id, IdAccess.IdName));
            var expression = Expression.Call(typeof(Queryable), nameof(Queryable.FirstOrDefault), new[] { typeof(T) }, query.Expression);
            return (T)await this.QueryAsync(expression, typeof(T), cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public Task<object> FindByIdAsync(object id, Type type, CancellationToken cancellationToken = default)
        {
            ArgumentGuard.ThrowIfNull(type, nameof(type));
            return ((Task)FindByIdAsyncMethod.MakeGenericMethod(type).Invoke(this, new[] { id, cancellationToken })).AwaitAndGetResultIfAwaitable();
        }

        /// <inheritdoc />
        public IQueryable<T> Query<T>()
        {
            return new RemoteQueryable<T>(this, typeof(T), null);
        }

        /// <inheritdoc />
        public IQueryable Query(Type type)
        {
            ArgumentGuard.ThrowIfNull(type, nameof(type));
            return (IQueryable)QueryMethod.MakeGenericMethod(type).Invoke(this, null);
        }

        /// <inheritdoc />
        public void SaveChanges()
        {
            this.SaveChanges(true);
        }

        /// <inheritdoc />
        public void SaveChanges(bool writeBack)
        {
            this.SaveChangesAsync(writeBack).GetAwaiter().GetResult();
        }

        /// <inheritdoc />
        public Task SaveChangesAsync(CancellationToken cancellationToken = default)
        {
            return this.SaveChangesAsync(true, cancellationToken);
        }

        /// <inheritdoc />
        public async Task SaveChangesAsync(bool writeBack, CancellationToken cancellationToken = default)
        {
            var eventArgs = new BeforeSaveEventArgs(this);
            this.Saving?.Invoke(this, eventArgs);
            if (eventArgs.Cancel)
            {
                return;
            }

            var commitData = this.CreateCommitData(writeBack);
            var result = await this.CrudHandler.CommitDataAsync(commitData, cancellationToken).ConfigureAwait(false);
            if (!string.IsNullOrEmpty(result.GeneralError))
            {
                throw new DataSaveException(result.GeneralError);
            }

            if (result.ValidationErrors.Any())
            {
                throw new DataValidationException(Localizer.Localize("The server rejected the changes."), result.ValidationErrors);
            }

            if (writeBack)
            {
                // The server returns the inserted objects in the order they were sent; the local
                // instances take over their ids before the values are written back.
                foreach (var (local, saved) in commitData.InsertOperations.Select(x => x.Value).Zip(result.InsertedObjects))
                {
                    IdAccess.SetId(local, IdAccess.GetId(saved));
                }

                this.ChangeTracker.RebuildEntitiesDictionary();
                this.ChangeTracker.UpdateEntities(result.InsertedObjects.Concat(result.UpdatedObjects));
            }

            foreach (var deleted in this.ChangeTracker.Entities.Where(x => x.State == EntityState.Deleted).ToList())
            {
                this.ChangeTracker.SetState(deleted, EntityState.Detached, false);
            }

            this.ChangeTracker.ResetEntities();

            eventArgs.OnSaved();
            this.Saved?.Invoke(this, eventArgs);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            this.ChangeTracker.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs a query on the server. Entities in the result are tracked; a sequence comes back as
        /// a list of the query's element type.
        /// </summary>
        /// <param name="expression">The query expression.</param>
        /// <param name="rootType">The element type of the root query.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The result.</returns>
        internal async Task<object> QueryAsync(Expression expression, Type rootType, CancellationToken cancellationToken)
        {
            var isSequence = typeof(IQueryable).IsAssignableFrom(expression.Type);
            var itemType = isSequence ? expression.Type.GetGenericArguments()[0] : expression.Type;
            var resultType = isSequence ? typeof(IEnumerable<>).MakeGenericType(itemType) : itemType;

            var result = await this.CrudHandler.QueryAsync(expression, rootType.Name, resultType, cancellationToken).ConfigureAwait(false);
            if (result == null || this.ChangeTracker.ModelDescription.GetTypeKind(itemType) != ModelTypeKind.Entity)
            {
                return result;
            }

            if (!isSequence)
            {
                return this.ChangeTracker.MaterializeEntities(new[] { result }).Cast<object>().Single();
            }

            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
            foreach (var entity in this.ChangeTracker.MaterializeEntities((IEnumerable)result))
            {
                list.Add(entity);
            }

            return list;
        }

        /// <summary>
        /// Collects the changes of the tracked entities. Changes of complex types go into the update
        /// of the entity that owns them, with the owner path in front of the property name.
        /// </summary>
        /// <param name="writeBack">Whether the server returns the saved entities.</param>
        /// <returns>The commit data.</returns>
        private CommitData CreateCommitData(bool writeBack)
        {
            var commitData = new CommitData { WriteBack = writeBack };
            var updates = new Dictionary<EntityInfo, CommitUpdateOperation>();
            foreach (var entityInfo in this.ChangeTracker.Entities.ToList())
            {
                if (entityInfo.Owner == null && entityInfo.State == EntityState.Added)
                {
                    commitData.InsertOperations.Add(new CommitInsertOperation { Value = entityInfo.Entity });
                }
                else if (entityInfo.Owner == null && entityInfo.State == EntityState.Deleted)
                {
                    commitData.DeleteOperations.Add(new CommitDeleteOperation { TypeName = entityInfo.Entity.GetType().Name, ObjectId = IdAccess.GetId(entityInfo.Entity) });
                }
                else if (entityInfo.State == EntityState.Modified)
                {
                    var root = entityInfo;
                    var prefix = string.Empty;
                    for (; root.Owner != null; root = root.Owner)
                    {
                        prefix = root.OwnerPath + "." + prefix;
                    }

                    if (root.State.IsIn(EntityState.Added, EntityState.Deleted))
                    {
                        continue;
                    }

                    var update = updates.GetOrAddValue(root, () => new CommitUpdateOperation { TypeName = root.Entity.GetType().Name, ObjectId = IdAccess.GetId(root.Entity) });
                    foreach (var propertyName in entityInfo.ModifiedProperties)
                    {
                        var property = entityInfo.Entity.GetType().GetProperty(propertyName);
                        if (property != null && property.CanWrite && this.ChangeTracker.ModelDescription.GetTypeKind(property.PropertyType).IsIn(ModelTypeKind.Scalar, ModelTypeKind.Entity))
                        {
                            update.UpdateValues.Add(new CommitUpdateValue { PropertyPath = prefix + propertyName, Value = property.GetValue(entityInfo.Entity) });
                        }
                    }

                    foreach (var collectionUpdate in entityInfo.ModifiedCollections.Values)
                    {
                        collectionUpdate.PropertyPath = prefix + collectionUpdate.PropertyPath;
                        update.UpdateCollections.Add(collectionUpdate);
                    }
                }
            }

            commitData.UpdateOperations.AddRange(updates.Values);
            return commitData;
        }
    }
}
