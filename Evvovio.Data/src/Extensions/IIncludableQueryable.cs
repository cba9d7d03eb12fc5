namespace Evvovio.Data.Extensions;

/// <summary>
/// A query whose last Include named a navigation of type <typeparamref name="TProperty"/>, so that
/// ThenInclude can continue from it. Twin of the Entity Framework Core interface of the same name.
/// </summary>
public interface IIncludableQueryable<out TEntity, out TProperty> : IQueryable<TEntity>
{
}
