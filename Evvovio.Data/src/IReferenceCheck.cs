using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Evvovio.Data
{
    /// <summary>
    /// Defines the contract of a service checking inverse relationships from an entity.
    /// </summary>
    public interface IReferenceCheck
    {
        #region Methods

        /// <summary>
        /// Gets whether an entity has an inverse relationship.
        /// </summary>
        /// <typeparam name="T">The type of the entity to test.</typeparam>
        /// <param name="id">The identifier of the entity to test.</param>
        /// <param name="cancellationToken">The token to cancel the operation.</param>
        /// <returns>
        /// <c>true</c> if the entity has an inverse relationship; otherwise, <c>false</c>.
        /// </returns>
        public Task<bool> IsInUseAsnyc<T>(object id, CancellationToken cancellationToken = default)
            where T: class
        {
            // Default interface method: implementers supply only the Type overload, and this
            // generic form forwards to it.
            return this.IsInUseAsnyc(typeof(T), id, cancellationToken);
        }

        /// <summary>
        /// Gets whether an entity has an inverse relationship.
        /// </summary>
        /// <param name="type">The <see cref="Type"/> of the entity to test.</param>
        /// <param name="id">The identifier of the entity to test.</param>
        /// <param name="cancellationToken">The token to cancel the operation.</param>
        /// <returns>
        /// <c>true</c> if the entity has an inverse relationship; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="type"/> is <c>null</c>.</exception>
        Task<bool> IsInUseAsnyc(Type type, object id, CancellationToken cancellationToken = default);

        /// <summary>
        /// Finds each entity which has an inverse relationship from the specified entity and returns them.
        /// </summary>
        /// <typeparam name="T">The type of the entity to test.</typeparam>
        /// <param name="id">The identifier of the entity to test.</param>
        /// <param name="dataContext">The data context to use.</param>
        /// <param name="cancellationToken">The token to cancel the operation.</param>
        /// <returns>
        /// A sequence of entity identifiers, which represent entities that have an inverse relationship.
        /// </returns>
        public Task<IEnumerable<object>> FindUsagesAsync<T>(object id, IDataContext? dataContext = null, CancellationToken cancellationToken = default)
            where T: class
        {
            // Forwards to the Type-based overload, passing dataContext and the token through
            // unchanged; a null context is passed on as null.
            return this.FindUsagesAsync(typeof(T), id, dataContext, cancellationToken);
        }

        /// <summary>
        /// Finds each entity which has an inverse relationship from the specified entity and returns them.
        /// </summary>
        /// <param name="type">The <see cref="Type"/> of the entity to test.</param>
        /// <param name="id">The identifier of the entity to test.</param>
        /// <param name="dataContext">The data context to use.</param>
        /// <param name="cancellationToken">The token to cancel the operation.</param>
        /// <returns>
        /// A sequence of entity identifiers, which represent entities that have an inverse relationship.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="type"/> is <c>null</c>.</exception>
        Task<IEnumerable<object>> FindUsagesAsync(Type type, object id, IDataContext? dataContext = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Finds all entities which have no inverse relationship and returns them.
        /// </summary>
        /// <typeparam name="T">The type of the entity to test.</typeparam>
        /// <param name="filter">A filter used to filter for certain entities.</param>
        /// <param name="dataContext">The data context to use.</param>
        /// <param name="cancellationToken">The token to cancel the operation.</param>
        /// <returns>A sequence of entities that have no inverse relationship.</returns>
        Task<IEnumerable<T>> FindUnusedAsync<T>(Expression<Func<T, bool>>? filter = null, IDataContext? dataContext = null, CancellationToken cancellationToken = default)
            where T: class;

        /// <summary>
        /// Type arguments are mapped in order: TReference becomes referenceType and TEntity becomes
        /// entityType. The lambda takes the entity first, then the reference.
        /// </summary>
        public void RegisterCustomPredicate<TReference, TEntity>(Expression<Func<TEntity, TReference, bool>> predicate)
        {
            this.RegisterCustomPredicate(typeof(TReference), typeof(TEntity), predicate);
        }

        /// <summary>
        /// Registers a predicate that implementers can use as a relationship test between the two
        /// types. The lambda is stored as untyped, so its parameter types must match entityType and
        /// referenceType in that order.
        /// </summary>
        void RegisterCustomPredicate(Type referenceType, Type entityType, LambdaExpression predicate);

        #endregion
    }
}
