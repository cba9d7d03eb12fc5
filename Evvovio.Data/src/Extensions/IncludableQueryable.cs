using System.Collections;
using System.Linq.Expressions;

namespace Evvovio.Data.Extensions;

/// <summary>
/// Wraps the query built by an Include so it can be typed as <see cref="IIncludableQueryable{TEntity, TProperty}"/>.
/// </summary>
internal sealed class IncludableQueryable<TEntity, TProperty> : IIncludableQueryable<TEntity, TProperty>, IAsyncEnumerable<TEntity>
{
    private readonly IQueryable<TEntity> queryable;

    public IncludableQueryable(IQueryable<TEntity> queryable)
    {
        this.queryable = queryable;
    }

    public Type ElementType => this.queryable.ElementType;

    public Expression Expression => this.queryable.Expression;

    public IQueryProvider Provider => this.queryable.Provider;

    public IEnumerator<TEntity> GetEnumerator() => this.queryable.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

    public IAsyncEnumerator<TEntity> GetAsyncEnumerator(CancellationToken cancellationToken = default)
    {
        // Queries of a store that cannot stream asynchronously are enumerated synchronously.
        return this.queryable is IAsyncEnumerable<TEntity> asyncEnumerable
            ? asyncEnumerable.GetAsyncEnumerator(cancellationToken)
            : this.queryable.ToAsyncEnumerable().GetAsyncEnumerator(cancellationToken);
    }
}
