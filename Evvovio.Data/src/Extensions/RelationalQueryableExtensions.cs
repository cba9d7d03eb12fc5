using System.Linq.Expressions;
using System.Reflection;
using Evvovio.Data.TypeMapping;

namespace Evvovio.Data.Extensions;

/// <summary>
/// Raw SQL queries for the queries of an <see cref="IDataContext"/>; mapped onto the Entity
/// Framework Core twin of the same name when the query runs.
/// </summary>
public static class RelationalQueryableExtensions
{
    private static readonly MethodInfo FromSqlRawMethod = typeof(RelationalQueryableExtensions).GetMethod(nameof(FromSqlRaw));

    /// <summary>
    /// Starts the query from the given SQL instead of the table. It must be the first method called on
    /// the queryable of the context, because the SQL is run against the original queryable of the store.
    /// </summary>
    public static IQueryable<TEntity> FromSqlRaw<TEntity>([OriginalQueryable] this IQueryable<TEntity> source, string sql, params object[] parameters)
        where TEntity : class
    {
        return source.Provider.CreateQuery<TEntity>(
            Expression.Call(null, FromSqlRawMethod.MakeGenericMethod(typeof(TEntity)), source.Expression, Expression.Constant(sql), Expression.Constant(parameters)));
    }
}
