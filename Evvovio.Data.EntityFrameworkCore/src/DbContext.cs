using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection;
using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Core.Logging;
using Evvovio.Data.TypeMapping;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Query.Internal;
using Serilog;

namespace Evvovio.Data.EntityFrameworkCore
{
    /// <summary>
    /// Adapts the ORM context to the application's data-context contract; entity types are resolved
    /// through TypeMapping so callers may query by interface and get the mapped concrete class.
    /// </summary>
    public abstract class DbContext : Microsoft.EntityFrameworkCore.DbContext, IDataContext, ITypeMappingProvider
    {
        /// <summary>
        ///     Logger.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();

        /// <summary>
        ///     The change tracker adapter.
        /// </summary>
        private readonly IChangeTracker changeTracker;

        /// <summary>
        ///     Redirects queries from Evvovio methods to Entity Framework Core methods.
        /// </summary>
        private readonly ExpressionRedirector? expressionRedirector;

        /// <summary>
        ///     Entities created with an alternate key, added on the next save.
        /// </summary>
        private readonly List<object> pendingAdds = new();

        // <summary>
        // Faster to cache the method info than using reflection.
        // </summary>
        private static readonly MethodInfo FindByIdMethod = typeof(IDataContext).GetMethod(
            nameof(IDataContext.FindById),
            BindingFlags.Instance | BindingFlags.Public,
            binder: null,
            new[] { typeof(object) },
            null)!;

        /// <summary>
        ///     Faster to cache the method info than using reflection.
        /// </summary>
        private static readonly MethodInfo SetMethodInfo = typeof(DbContext).GetMethods().FirstOrDefault(x => x.Name == nameof(DbContext.Set) && x.IsGenericMethodDefinition && x.GetParameters().Length == 0)!;

        /// <summary>
        /// Both constructors must build the change tracker adapter last, after the mapping and
        /// redirector are set, because the adapter wraps the base tracker of this instance.
        /// </summary>
        protected DbContext(ITypeMapping typeMapping, ExpressionRedirector? expressionRedirector)
        {
            ArgumentGuard.ThrowIfNull(typeMapping, nameof(typeMapping));
            // The redirector is declared nullable but is required here, so every queryable built
            // later always has one to rewrite expressions with.
            ArgumentGuard.ThrowIfNull(expressionRedirector, nameof(ExpressionRedirector));

            TypeMapping = typeMapping;
            this.expressionRedirector = expressionRedirector;

            changeTracker = new ChangeTrackerAdapter(base.ChangeTracker);
        }

        protected DbContext(ITypeMapping typeMapping, ExpressionRedirector? expressionRedirector, DbContextOptions options)
            : base(options)
        {
            ArgumentGuard.ThrowIfNull(typeMapping, nameof(typeMapping));
            ArgumentGuard.ThrowIfNull(expressionRedirector, nameof(ExpressionRedirector));

            TypeMapping = typeMapping;
            this.expressionRedirector = expressionRedirector;

            changeTracker = new ChangeTrackerAdapter(base.ChangeTracker);
        }

        /// <summary>
        ///     Fires just before saving changes.
        /// </summary>
        public event EventHandler<BeforeSaveEventArgs>? Saving;

        /// <summary>
        ///     Fires just after saving changes.
        /// </summary>
        public event EventHandler<SaveEventArgs>? Saved;

        /// <summary>
        ///     Gets the change tracker.
        /// </summary>
        IChangeTracker IDataContext.ChangeTracker
            => changeTracker;

        /// <summary>
        ///     Gets the type mapper.
        /// </summary>
        public ITypeMapping TypeMapping { get; }

        /// <summary>
        ///     Creates and adds a new entity.
        /// </summary>
        /// <typeparam name="T">The type of entity.</typeparam>
        /// <returns>The created entity.</returns>
        public T Create<T>()
        {
            // The entity is created from the concrete mapped type and then marked for insert;
            // CreateDetached returns it without tracking.
            var entity = CreateDetached<T>();
            // An alternate key must be set before the entity is tracked, so such an entity is
            // added when the changes are saved, after the caller has set its key.
            if (Model.FindEntityType(entity!.GetType())?.GetKeys().Any(x => !x.IsPrimaryKey()) == true)
            {
                pendingAdds.Add(entity);
            }
            else
            {
                Add(entity!);
            }

            return entity;
        }

        /// <summary>
        ///     Adds the entities created with an alternate key that are not tracked yet.
        /// </summary>
        private void AddPendingEntities()
        {
            foreach (var entity in pendingAdds.Where(x => Entry(x).State == Microsoft.EntityFrameworkCore.EntityState.Detached))
            {
                Add(entity);
            }

            pendingAdds.Clear();
        }

        /// <summary>
        ///     Creates a new entity without adding it.
        /// </summary>
        /// <typeparam name="T">The type of entity.</typeparam>
        /// <returns>The created entity.</returns>
        public T CreateDetached<T>()
            => (T)Activator.CreateInstance(TypeMapping.GetConcreteType(typeof(T))!, nonPublic: true)!;

        /// <summary>
        ///     Deletes an entity.
        /// </summary>
        /// <param name="entity">The entity to delete.</param>
        public void Delete(object entity)
            => Remove(entity);

        /// <summary>
        ///     Deletes an entity range.
        /// </summary>
        /// <param name="entities">The entities to delete.</param>
        public void DeleteRange(IQueryable entities)
        {
            ArgumentGuard.ThrowIfNull(entities, nameof(entities));

            // Each element is removed one at a time, so the query runs and loads the entities
            // before they are marked deleted.
            foreach (object? entity in entities)
            {
                Remove(entity);
            }
        }

        /// <summary>
        ///     Updates an entity range.
        /// </summary>
        /// <param name="entities">The entities to update.</param>
        public void UpdateRange(IEnumerable entities)
            => entities.Cast<object>().ForEach(x => Update(x));

        /// <summary>
        ///     Gets an entity by its identifier.
        /// </summary>
        /// <typeparam name="T">The type of entity.</typeparam>
        /// <param name="id">The identifier of the type.</param>
        /// <returns>The returned entity of null if no entity was found.</returns>
        public Task<T?> FindByIdAsync<T>(object id, CancellationToken cancellationToken = default)
            where T : class
            => Task.Run(() => FindById<T>(id), cancellationToken);

        /// <summary>
        ///     Gets an entity by its identifier.
        /// </summary>
        /// <param name="id">The identifier of the type.</param>
        /// <param name="type">The type of entity.</param>
        /// <returns>The returned entity of null if no entity was found.</returns>
        public async Task<object?> FindByIdAsync(object id,
            Type type,
            CancellationToken cancellationToken = default)
        {
            ArgumentGuard.ThrowIfNull(type, nameof(type));

            // Reflection lets a runtime type reach the generic FindById; the id is passed as the
            // single object argument.
            var findByIdGenericMethod = FindByIdMethod.MakeGenericMethod(type);
            // Invoke wraps exceptions thrown inside FindById in a TargetInvocationException, and
            // the lookup itself runs synchronously on a pool thread.
            return await Task.Run(() => findByIdGenericMethod.Invoke(this, new[] { id }), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        ///     Gets an entity by its identifier.
        /// </summary>
        /// <typeparam name="T">The type of entity.</typeparam>
        /// <param name="id">The identifier of the type.</param>
        /// <returns>The returned entity of null if no entity was found.</returns>
        public T? FindById<T>(object id)
            where T : class
        {
            // The lookup compares a property named "Id", so entities without that property cannot
            // be found this way.
            var expression = ExpressionBuilder.BuildCompareLamdba<T>(id, "Id");
            // Going through Query applies type mapping and redirection; the result is null when no
            // row matches.
            return ((IDataContext)this).Query<T>().FirstOrDefault(expression);
        }

        /// <summary>
        ///     Gets an entity by its identifier.
        /// </summary>
        /// <param name="id">The identifier of the type.</param>
        /// <param name="type">The type of entity.</param>
        /// <returns>The returned entity of null if no entity was found.</returns>
        public object? FindById(object id, Type type)
        {
            ArgumentGuard.ThrowIfNull(type, nameof(type));

            var findByIdGenericMethod = FindByIdMethod.MakeGenericMethod(type);
            return findByIdGenericMethod.Invoke(this, new[] { id });
        }

        /// <summary>
        ///     Saves the changes and returns the number of entities changed.
        /// </summary>
        /// <returns>The number of entities changed.</returns>
        public override int SaveChanges()
        {
            AddPendingEntities();

            // Detect changes.
            ChangeTracker.DetectChanges();

            // Before save event.
            var saveEventArgs = new BeforeSaveEventArgs(this);
            // Handlers run after the first DetectChanges, so the event arguments see the pending
            // changes and may set Cancel.
            Saving?.Invoke(this, saveEventArgs);

            // Check cancel flag.
            if (saveEventArgs.Cancel)
            {
                Log.Debug("Save has been canceled.");
                // A cancelled save reports zero changes and raises no Saved event.
                return 0;
            }

            // Only the second detection, the save and the Saved handlers are wrapped, so
            // exceptions from Saving handlers propagate unwrapped.
            try
            {
                // Detect changes again. We do this since the BeforeSave may be used to update the fields.
                ChangeTracker.DetectChanges();

                // Save changes.
                int numberOfChanges = base.SaveChanges();

                // Call On Saved on save event args.
                saveEventArgs.OnSaved();

                // Call save event handler.
                Saved?.Invoke(this, saveEventArgs);

                // Return number of changes.
                return numberOfChanges;
            }
            catch (DbUpdateConcurrencyException ex)
            {
                // Concurrency conflicts get their own exception type so callers can tell them
                // apart from other save failures.
                Log.Error(ex, "Error while saving changes.");
                throw new DataSaveConcurrencyException(ex);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while saving changes.");
                // Any other failure, including one thrown by a Saved handler, is wrapped as a save
                // exception.
                throw new DataSaveException(ex);
            }
        }

        /// <summary>
        ///     Saves the changes.
        /// </summary>
        void IDataContext.SaveChanges()
            => SaveChanges();

        /// <summary>
        ///     Saves the changes and returns the number of entities changed.
        /// </summary>
        /// <returns>Task containing the number of entities changed.</returns>
        public override async Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
        {
            AddPendingEntities();

            // Detect changes.
            ChangeTracker.DetectChanges();

            // Before save event.
            var eventArgs = new BeforeSaveEventArgs(this);
            // Same order as SaveChanges: detect, notify, honour cancel, detect again, save, then
            // notify again.
            Saving?.Invoke(this, eventArgs);

            // Check cancel flag.
            if (eventArgs.Cancel)
            {
                Log.Debug("Save has been canceled.");
                return 0;
            }

            try
            {
                // Detect changes again. We do this since the BeforeSave may be used to update the fields.
                ChangeTracker.DetectChanges();

                // Save changes.
                int numberOfChanges = await base.SaveChangesAsync(cancellationToken).ConfigureAwait(true);

                // Call On Saved on save event args.
                eventArgs.OnSaved();

                // Call save event handler.
                Saved?.Invoke(this, eventArgs);

                // Return number of changes.
                return numberOfChanges;
            }
            catch (DbUpdateConcurrencyException ex)
            {
                Log.Error(ex, "Error while saving changes.");
                throw new DataSaveConcurrencyException(ex);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while saving changes.");
                throw new DataSaveException(ex);
            }
        }

        /// <summary>
        ///     Makes a <see cref="IQueryable{T}" />.
        /// </summary>
        /// <typeparam name="T">The type to make query for.</typeparam>
        /// <returns>The created <see cref="IQueryable{T}" />.</returns>
        IQueryable<T> IDataContext.Query<T>()
            => (IQueryable<T>)GetQueryable(typeof(T));

        /// <summary>
        ///     Makes a <see cref="IQueryable" />.
        /// </summary>
        /// <param name="type">The type to make query for.</param>
        /// <returns>The created <see cref="IQueryable" />.</returns>
        IQueryable IDataContext.Query(Type type)
            => GetQueryable(type);

        /// <summary>
        ///     Makes a <see cref="IQueryable{T}" />.
        /// </summary>
        /// <typeparam name="T">The type to make query for.</typeparam>
        /// <returns>The created <see cref="IQueryable{T}" />.</returns>
        public IQueryable<T> Query<T>()
            => (IQueryable<T>)GetQueryable(typeof(T));

        /// <summary>
        ///     Saves the changes and returns the number of entities changed.
        /// </summary>
        async Task IDataContext.SaveChangesAsync(CancellationToken cancellationToken)
            => await SaveChangesAsync(cancellationToken).ConfigureAwait(true);

        /// <summary>
        ///     Saves the changes and returns the number of entities changed.
        /// </summary>
        /// <param name="writeBack">This parameter doesn't do anything and is kept for compatibility.</param>
        /// <returns>The number of entities changed.</returns>
        void IDataContext.SaveChanges(bool writeBack)
            => SaveChanges();

        /// <summary>
        ///     Saves the changes and returns the number of entities changed.
        /// </summary>
        /// <param name="writeBack">This parameter doesn't do anything and is kept for compatibility.</param>
        /// <returns>Task containing the number of entities changed.</returns>
        Task IDataContext.SaveChangesAsync(bool writeBack, CancellationToken cancellationToken)
            => SaveChangesAsync(cancellationToken);

        /// <summary>
        ///     Updates an entity and makes sure changes are not lost in case of simultaneous edits.
        /// </summary>
        /// <param name="entity">The entity to update.</param>
        void IDataContext.Update(object entity)
            => Update(entity);

        /// <summary>
        ///     Add an entity. Adding entity marks it for insert.
        /// </summary>
        /// <param name="entity">The entity to add.</param>
        void IDataContext.Add(object entity)
            => Add(entity);

        /// <summary>
        ///     Attach an entity.
        ///     Attach differs from add since it loads the data for this entity from db
        ///     contrary to add that marks it for insert.
        /// </summary>
        /// <param name="entity">The entity to add.</param>
        void IDataContext.Attach(object entity)
        {
            Attach(entity);
        }

        /// <summary>
        ///     Gets the queryable for query type.
        /// </summary>
        /// <param name="queryType">The query type.</param>
        /// <returns>The queryable.</returns>
        protected virtual IQueryable GetQueryable(Type queryType)
        {
            var set = GetSet(queryType);

            // Return queryable for proper type.
            var queryableType = typeof(AsyncMappedQueryable<>).MakeGenericType(queryType);

            // The argument order must match an AsyncMappedQueryable constructor: source set,
            // redirector, set resolver for other types, and an expression formatter.
            var queryableInstance = (IQueryable)Activator.CreateInstance(
                queryableType,
                set,
                expressionRedirector,
                new Func<Type, IQueryable>(GetSet),
                new Func<Expression, string>(x => GetExpressionAsString(x, queryType)));

            return queryableInstance;
        }

        /// <summary>
        ///     Gets the expression as string.
        /// </summary>
        /// <param name="expression">The expression to transform.</param>
        /// <param name="rootType">The root type.</param>
        private static string GetExpressionAsString(Expression expression, Type rootType)
        {
            // EF prints a query root as its type name in square brackets, and this text is what
            // gets replaced.
            string rootExpression = $"[{typeof(FromSqlQueryRootExpression).FullName}]";
            string newExpressionString = expression.ToString();
            if (newExpressionString.Contains(rootExpression, StringComparison.Ordinal))
            {
                RawSqlExctractor rawSqlExctractor = new();
                rawSqlExctractor.Visit(expression);
                // For raw SQL roots the root text is replaced with the root type name and the SQL
                // text, for example "Query:[Order, Sql: select ...]".
                newExpressionString = newExpressionString.Replace(rootExpression, $"Query:[{rootType.Name}, Sql: {rawSqlExctractor.Sql}]", StringComparison.Ordinal);
            }
            else
            {
                // Here the closing bracket is part of the search text, so a bracket after the name
                // stays in the output.
                newExpressionString = newExpressionString.Replace(typeof(Microsoft.EntityFrameworkCore.Query.QueryRootExpression).FullName + "]", $"Query:[{rootType.Name}]", StringComparison.Ordinal);
            }

            return newExpressionString;
        }

        /// <summary>
        ///     Gets the set for a specific query type.
        /// </summary>
        /// <param name="queryType">The type of query.</param>
        /// <returns>The set of query.</returns>
        private IQueryable GetSet(Type queryType)
        {
            // Resolve concrete type.
            var type = TypeMapping.GetConcreteType(queryType)!;

            // The parameterless generic Set method is used.
            return (IQueryable)SetMethodInfo
                .MakeGenericMethod(type!)
                .Invoke(this, null)!;
        }

        /// <summary>
        ///     Helper class to extract raw sql from expression.
        /// </summary>
        private class RawSqlExctractor : ExpressionVisitor
        {
            /// <summary>
            ///     Gets raw sql.
            /// </summary>
            public string Sql { get; private set; }

            /// <summary>
            /// Every node is still visited, so when several raw SQL roots occur, the last one
            /// visited sets Sql.
            /// </summary>
            [return: NotNullIfNotNull("node")]
            public override Expression? Visit(Expression? node)
            {
                if (node is FromSqlQueryRootExpression fromSqlQueryRootExpression)
                {
                    Sql = fromSqlQueryRootExpression.Sql;
                }

                return base.Visit(node);
            }
        }
    }
}
