using System.Collections;

namespace Evvovio.Data;

/// <summary>
/// A unit of work over entities addressed by their interfaces: queries, tracks and saves them.
/// </summary>
public interface IDataContext : IDisposable
{
    /// <summary>
    /// Occurs before the changes are saved; a handler may cancel the save.
    /// </summary>
    event EventHandler<BeforeSaveEventArgs> Saving;

    /// <summary>
    /// Occurs after the changes have been saved.
    /// </summary>
    event EventHandler<SaveEventArgs> Saved;

    IChangeTracker ChangeTracker { get; }

    void Add(object entity);

    void Attach(object entity);

    void Update(object entity);

    void UpdateRange(IEnumerable entities);

    void Delete(object entity);

    void DeleteRange(IQueryable entities);

    /// <summary>
    /// Creates a new entity of the type mapped to <typeparamref name="T"/> and adds it.
    /// </summary>
    T Create<T>();

    /// <summary>
    /// Creates a new entity of the type mapped to <typeparamref name="T"/> without adding it.
    /// </summary>
    T CreateDetached<T>();

    T FindById<T>(object id)
        where T : class;

    object FindById(object id, Type type);

    Task<T> FindByIdAsync<T>(object id, CancellationToken cancellationToken = default)
        where T : class;

    Task<object> FindByIdAsync(object id, Type type, CancellationToken cancellationToken = default);

    IQueryable<T> Query<T>();

    IQueryable Query(Type type);

    void SaveChanges();

    void SaveChanges(bool writeBack);

    Task SaveChangesAsync(CancellationToken cancellationToken = default);

    Task SaveChangesAsync(bool writeBack, CancellationToken cancellationToken = default);
}
