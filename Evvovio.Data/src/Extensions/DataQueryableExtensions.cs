using System.Linq.Expressions;
using System.Reflection;
using Evvovio.Core.Extensions;

namespace Evvovio.Data.Extensions;

/// <summary>
/// Query methods for the queries of an <see cref="IDataContext"/>. The ones that stay in the query
/// (Include, ThenInclude) are mapped by name and parameter types onto their Entity Framework Core
/// twins when the query runs; the async ones run the query.
/// </summary>
public static class DataQueryableExtensions
{
    private static readonly MethodInfo IncludeStringMethod = GetMethod(nameof(Include), x => x[1].ParameterType == typeof(string));
    private static readonly MethodInfo IncludeMethod = GetMethod(nameof(Include), x => x[1].ParameterType != typeof(string));
    private static readonly MethodInfo ThenIncludeAfterCollectionMethod = GetMethod(nameof(ThenInclude), x => x[0].ParameterType.GetGenericArguments()[1].IsGenericType);
    private static readonly MethodInfo ThenIncludeAfterReferenceMethod = GetMethod(nameof(ThenInclude), x => !x[0].ParameterType.GetGenericArguments()[1].IsGenericType);
    private static readonly MethodInfo FirstOrDefaultMethod = new Func<IQueryable<object>, object>(Queryable.FirstOrDefault).Method.GetGenericMethodDefinition();

    /// <summary>
    /// Loads the navigations named by the dot-separated path with the entities.
    /// </summary>
    public static IQueryable<TEntity> Include<TEntity>(this IQueryable<TEntity> source, string navigationPropertyPath)
        where TEntity : class
    {
        // In-memory queries have nothing to load.
        if (source.Provider is EnumerableQuery)
        {
            return source;
        }

        return source.Provider.CreateQuery<TEntity>(
            Expression.Call(null, IncludeStringMethod.MakeGenericMethod(typeof(TEntity)), source.Expression, Expression.Constant(navigationPropertyPath)));
    }

    /// <summary>
    /// Loads the navigation selected by the lambda with the entities.
    /// </summary>
    public static IIncludableQueryable<TEntity, TProperty> Include<TEntity, TProperty>(this IQueryable<TEntity> source, Expression<Func<TEntity, TProperty>> navigationPropertyPath)
        where TEntity : class
    {
        if (source.Provider is EnumerableQuery)
        {
            return new IncludableQueryable<TEntity, TProperty>(source);
        }

        return new IncludableQueryable<TEntity, TProperty>(source.Provider.CreateQuery<TEntity>(
            Expression.Call(null, IncludeMethod.MakeGenericMethod(typeof(TEntity), typeof(TProperty)), source.Expression, Expression.Quote(navigationPropertyPath))));
    }

    /// <summary>
    /// Loads a navigation of the items of the collection included before.
    /// </summary>
    public static IIncludableQueryable<TEntity, TProperty> ThenInclude<TEntity, TPreviousProperty, TProperty>(this IIncludableQueryable<TEntity, IEnumerable<TPreviousProperty>> source, Expression<Func<TPreviousProperty, TProperty>> navigationPropertyPath)
        where TEntity : class
    {
        return CreateThenInclude<TEntity, TProperty>(source, ThenIncludeAfterCollectionMethod.MakeGenericMethod(typeof(TEntity), typeof(TPreviousProperty), typeof(TProperty)), navigationPropertyPath);
    }

    /// <summary>
    /// Loads a navigation of the reference included before.
    /// </summary>
    public static IIncludableQueryable<TEntity, TProperty> ThenInclude<TEntity, TPreviousProperty, TProperty>(this IIncludableQueryable<TEntity, TPreviousProperty> source, Expression<Func<TPreviousProperty, TProperty>> navigationPropertyPath)
        where TEntity : class
    {
        return CreateThenInclude<TEntity, TProperty>(source, ThenIncludeAfterReferenceMethod.MakeGenericMethod(typeof(TEntity), typeof(TPreviousProperty), typeof(TProperty)), navigationPropertyPath);
    }

    /// <summary>
    /// Runs the query and returns its entities as a list.
    /// </summary>
    public static async Task<List<TSource>> ToListAsync<TSource>(this IQueryable<TSource> source, CancellationToken cancellationToken = default)
    {
        var list = new List<TSource>();
        if (source is IAsyncEnumerable<TSource> asyncEnumerable)
        {
            await foreach (var item in asyncEnumerable.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                list.Add(item);
            }
        }
        else
        {
            list.AddRange(source);
        }

        return list;
    }

    /// <summary>
    /// Runs the query and returns its first entity, or the default value when it has none.
    /// </summary>
    public static Task<TSource> FirstOrDefaultAsync<TSource>(this IQueryable<TSource> source, CancellationToken cancellationToken = default)
    {
        var expression = Expression.Call(null, FirstOrDefaultMethod.MakeGenericMethod(typeof(TSource)), source.Expression);
        if (source.Provider is IAsyncQueryProvider asyncQueryProvider)
        {
            return asyncQueryProvider.ExecuteAsync<TSource>(expression, cancellationToken);
        }

        return Task.FromResult(source.Provider.Execute<TSource>(expression));
    }

    /// <summary>
    /// Adds an Include of each owned navigation (members with IsOwner), and of the owned
    /// navigations of these, to the query.
    /// </summary>
    public static IQueryable<T> IncludeOwnedObjects<T>(this IQueryable<T> source)
        where T : class
    {
        foreach (var path in GetOwnedPaths(typeof(T), null, new HashSet<Type>()))
        {
            source = source.Include(path);
        }

        return source;
    }

    private static IEnumerable<string> GetOwnedPaths(Type type, string prefix, HashSet<Type> visited)
    {
        // A type owning itself further down would loop forever.
        if (!visited.Add(type))
        {
            yield break;
        }

        foreach (var property in type.GetOwnedProperties())
        {
            var path = prefix == null ? property.Name : prefix + "." + property.Name;
            yield return path;

            var ownedType = property.PropertyType;
            if (ownedType != typeof(string) && ownedType.TryGetEnumerableItemType(out var itemType))
            {
                ownedType = itemType;
            }

            foreach (var ownedPath in GetOwnedPaths(ownedType, path, visited))
            {
                yield return ownedPath;
            }
        }

        visited.Remove(type);
    }

    private static IIncludableQueryable<TEntity, TProperty> CreateThenInclude<TEntity, TProperty>(IQueryable<TEntity> source, MethodInfo method, LambdaExpression navigationPropertyPath)
    {
        if (source.Provider is EnumerableQuery)
        {
            return new IncludableQueryable<TEntity, TProperty>(source);
        }

        return new IncludableQueryable<TEntity, TProperty>(source.Provider.CreateQuery<TEntity>(
            Expression.Call(null, method, source.Expression, Expression.Quote(navigationPropertyPath))));
    }

    private static MethodInfo GetMethod(string name, Func<ParameterInfo[], bool> predicate)
    {
        return typeof(DataQueryableExtensions).GetMethods(BindingFlags.Public | BindingFlags.Static)
            .Single(x => x.Name == name && predicate(x.GetParameters()));
    }
}
