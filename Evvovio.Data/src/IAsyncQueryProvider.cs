using System.Linq.Expressions;

namespace Evvovio.Data;

/// <summary>
/// A query provider that can run a query asynchronously.
/// </summary>
public interface IAsyncQueryProvider : IQueryProvider
{
    Task<TResult> ExecuteAsync<TResult>(Expression expression, CancellationToken cancellationToken = default);

    Task<object> ExecuteAsync(Expression expression, CancellationToken cancellationToken = default);
}
