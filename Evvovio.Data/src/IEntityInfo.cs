using System.Linq.Expressions;

namespace Evvovio.Data;

/// <summary>
/// The tracking entry of one entity.
/// </summary>
public interface IEntityInfo
{
    EntityState State { get; set; }

    object Entity { get; }

    /// <summary>
    /// Gets the entry of the entity that owns this one (for complex types), or null.
    /// </summary>
    IEntityInfo Owner { get; }

    /// <summary>
    /// Gets whether <see cref="EntityOriginalValue"/> can be read.
    /// </summary>
    bool SupportsOriginalValue { get; }

    object EntityOriginalValue(string propertyName);

    bool IsLoaded<T>(Expression<Func<T, object>> propertyExpression);

    Task ReloadAsync(bool loadWithOwnedObjects = true, CancellationToken cancellationToken = default);
}
