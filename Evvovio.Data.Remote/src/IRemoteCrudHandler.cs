namespace Evvovio.Data.Remote
{
    using System;
    using System.Linq.Expressions;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Carries the queries, commits and lazy loads of a <see cref="RemoteContext"/> to the server.
    /// </summary>
    public interface IRemoteCrudHandler
    {
        /// <summary>
        /// Runs a query on the server.
        /// </summary>
        /// <param name="expression">The query expression.</param>
        /// <param name="baseQueryType">The name of the type the query starts from.</param>
        /// <param name="resultType">The type of the result.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The result.</returns>
        Task<object> QueryAsync(Expression expression, string baseQueryType, Type resultType, CancellationToken cancellationToken);

        /// <summary>
        /// Sends the changes to the server.
        /// </summary>
        /// <param name="commitData">The changes.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The result of the commit.</returns>
        Task<CommitResult> CommitDataAsync(CommitData commitData, CancellationToken cancellationToken);

        /// <summary>
        /// Loads a property of an entity from the server.
        /// </summary>
        /// <typeparam name="T">The type of the loaded value.</typeparam>
        /// <param name="ownerType">The owner type name.</param>
        /// <param name="path">The property path.</param>
        /// <param name="ownerId">The owner id.</param>
        /// <param name="id">The id of the related entity.</param>
        /// <returns>The loaded value.</returns>
        Task<T> LazyLoadAsync<T>(string ownerType, string path, object ownerId, object id)
            where T : class;
    }
}
