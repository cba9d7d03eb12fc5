/*
 * Routes each data operation to one of several underlying data contexts, chosen by the entity type
 * involved, so one IDataContext can span several stores. Contexts are created lazily by the first
 * factory whose SupportsEntityType accepts the type. Only contexts created so far take part in
 * saving, disposing and change-tracker settings. Child contexts' Saving and Saved events are
 * relayed through this object. A shared cancel flag lets a cancel raised for one context stop the
 * contexts that save after it in the same call, and the flag is reset when that call ends.
 */
using System.Linq.Expressions;
using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;
using System.Collections;
using Evvovio.Core;

namespace Evvovio.Data;

public class MultiDataContext : IDataContext
{
    private static readonly ILocalizationService Localizer = Data.Localizer.Instance;

    /// <summary>
    /// Factories in constructor order, each paired with its context. The context stays null until
    /// GetContext first needs that factory, and the slot is then overwritten with the created
    /// context.
    /// </summary>
    private readonly List<(IDataContextFactory Factory, IDataContext Context)> factories = new();

    /// <summary>
    /// Set when a Saving handler cancels, so ContextBeforeSave cancels the remaining contexts'
    /// saves without raising Saving again. Cleared in the finally blocks of both SaveChanges
    /// overloads.
    /// </summary>
    private bool savingCancelled;

    public MultiDataContext(params IDataContextFactory[] factories)
    {
        ArgumentGuard.ThrowIfNullOrEmpty(factories);

        foreach (var factory in factories)
        {
            this.factories.Add((factory, null));
        }

        // Settings made on this tracker are kept in it and copied onto each context that
        // GetContext creates later.
        this.ChangeTracker = new MultiChangeTracker(this);
    }

    public event EventHandler<BeforeSaveEventArgs> Saving;

    public event EventHandler<SaveEventArgs> Saved;

    public IChangeTracker ChangeTracker { get; }

    /// <summary>
    /// Only contexts already created; a factory that no call has needed yet adds nothing to saves,
    /// disposal or tracker queries.
    /// </summary>
    private IEnumerable<IDataContext> CurrentContexts =>
        this.factories.Select(x => x.Context).WhereNotNull();

    public void Add(object entity)
    {
        ArgumentGuard.ThrowIfNull(entity);

        this.GetContext(entity.GetType()).Add(entity);
    }

    public void Attach(object entity)
    {
        ArgumentGuard.ThrowIfNull(entity);

        this.GetContext(entity.GetType()).Attach(entity);
    }

    public T Create<T>()
    {
        return this.GetContext(typeof(T)).Create<T>();
    }

    public T CreateDetached<T>()
    {
        return this.GetContext(typeof(T)).CreateDetached<T>();
    }

    public void Delete(object entity)
    {
        ArgumentGuard.ThrowIfNull(entity);

        this.GetContext(entity.GetType()).Delete(entity);
    }

    public void DeleteRange(IQueryable entities)
    {
        ArgumentGuard.ThrowIfNull(entities);

        // Each item is routed by its own runtime type, so one set may span several contexts; the
        // query is still being enumerated while deletes are issued.
        foreach (var entity in entities)
        {
            this.Delete(entity);
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    public Task<T> FindByIdAsync<T>(object id, CancellationToken cancellationToken = default)
        where T : class
    {
        return this.GetContext(typeof(T)).FindByIdAsync<T>(id, cancellationToken);
    }

    public Task<object> FindByIdAsync(object id, Type type, CancellationToken cancellationToken = default)
    {
        ArgumentGuard.ThrowIfNull(type);

        return this.GetContext(type).FindByIdAsync(id, type, cancellationToken);
    }

    public T FindById<T>(object id)
        where T : class
    {
        return this.GetContext(typeof(T)).FindById<T>(id);
    }

    public object FindById(object id, Type type)
    {
        ArgumentGuard.ThrowIfNull(type);
        ArgumentGuard.ThrowIfNull(id);

        return this.GetContext(type).FindById(id, type);
    }

    public IQueryable<T> Query<T>()
    {
        return this.GetContext(typeof(T)).Query<T>();
    }

    public IQueryable Query(Type type)
    {
        ArgumentGuard.ThrowIfNull(type);

        return this.GetContext(type).Query(type);
    }

    public Task SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        return this.SaveChangesAsync(true, cancellationToken);
    }

    public void SaveChanges()
    {
        this.SaveChanges(true);
    }

    public void SaveChanges(bool writeBack)
    {
        try
        {
            // Contexts save one after another in factory order; if one throws, the later ones are
            // not saved, and the finally still clears the cancel flag for the next call.
            this.CurrentContexts.ForEach(x => x.SaveChanges(writeBack));
        }
        finally
        {
            this.savingCancelled = false;
        }
    }

    public async Task SaveChangesAsync(bool writeBack, CancellationToken cancellationToken = default)
    {
        try
        {
            // All created contexts start saving together and the task completes when all have
            // finished; a cancel recorded by one context's Saving handler only affects contexts
            // whose Saving event fires afterwards.
            await Task.WhenAll(
                this.CurrentContexts.Select(x => x.SaveChangesAsync(writeBack, cancellationToken)).ToArray()).ConfigureAwait(false);
        }
        finally
        {
            this.savingCancelled = false;
        }
    }

    public void Update(object entity)
    {
        ArgumentGuard.ThrowIfNull(entity);

        this.GetContext(entity.GetType()).Update(entity);
    }

    public void UpdateRange(IEnumerable entities)
    {
        ArgumentGuard.ThrowIfNull(entities);

        foreach (var entity in entities)
        {
            this.Update(entity);
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            foreach (var context in this.CurrentContexts)
            {
                context.Dispose();
            }
        }
    }

    private IDataContext GetContext(Type type)
    {
        // The first factory that supports the type wins, so constructor order decides overlaps.
        // Example: A supports X, B supports X and Y; X goes to A's context, Y to B's.
        for (var i = 0; i < this.factories.Count; i++)
        {
            var data = this.factories[i];
            if (data.Factory.SupportsEntityType(type))
            {
                if (data.Context == null)
                {
                    // New contexts take the current tracking and lazy-loading settings so they
                    // match the contexts created earlier.
                    var context = data.Factory.CreateContext();
                    context.ChangeTracker.IsLazyLoadingEnabled = this.ChangeTracker.IsLazyLoadingEnabled;
                    context.ChangeTracker.TrackEntities = this.ChangeTracker.TrackEntities;
                    // Handlers are attached once per context, when it is created, so each child's
                    // save events reach this object exactly once.
                    context.Saving += this.ContextBeforeSave;
                    context.Saved += this.ContextAfterSave;

                    // The tuple is a value, so the list slot must be replaced for the new context
                    // to be found on the next call.
                    this.factories[i] = (data.Factory, context);
                    return context;
                }
                else
                {
                    return data.Context;
                }
            }
        }

        // Reached when no factory accepts the type; no context is created then.
        throw new InvalidOperationException(Localizer.Localize("Type '{0}' is not supported by any context.", type.FullName));
    }

    private void ContextAfterSave(object sender, SaveEventArgs e)
    {
        // Relayed with the child context as sender, not this object.
        this.Saved?.Invoke(sender, e);
    }

    private void ContextBeforeSave(object sender, BeforeSaveEventArgs e)
    {
        // A handler already cancelled during this save call, so the remaining contexts are
        // cancelled without asking handlers again.
        if (this.savingCancelled)
        {
            e.Cancel = true;
            return;
        }

        this.Saving?.Invoke(sender, e);

        // Keeps the handler's decision for the contexts that raise Saving next in the same call.
        this.savingCancelled = e.Cancel;
    }

    /// <summary>
    /// Change tracker over the created child contexts: settings are stored here and pushed to live
    /// contexts, and entity lists are merged.
    /// </summary>
    private class MultiChangeTracker : IChangeTracker
    {
        private readonly MultiDataContext multiDataContext;

        private bool trackEntities = true;
        private bool isLazyLoadingEnabled = true;

        public MultiChangeTracker(MultiDataContext multiDataContext)
        {
            this.multiDataContext = multiDataContext;
        }

        public bool TrackEntities
        {
            get => this.trackEntities;
            set
            {
                this.trackEntities = value;
                // Applies to contexts created so far; contexts created later get the value in
                // GetContext.
                this.multiDataContext.CurrentContexts.ForEach(x => x.ChangeTracker.TrackEntities = value);
            }
        }

        public bool IsLazyLoadingEnabled
        {
            get => this.isLazyLoadingEnabled;
            set
            {
                this.isLazyLoadingEnabled = value;
                this.multiDataContext.CurrentContexts.ForEach(x => x.ChangeTracker.IsLazyLoadingEnabled = value);
            }
        }

        /// <summary>
        /// Concatenates the tracked entities of each created context, in factory order.
        /// </summary>
        public IEnumerable<IEntityInfo> Entities =>
            this.multiDataContext.CurrentContexts.SelectMany(x => x.ChangeTracker.Entities);

        public IEntityInfo Entity(object entity)
        {
            // May create the matching context as a side effect, since GetContext creates it on
            // first use.
            return this.multiDataContext.GetContext(entity.GetType()).ChangeTracker.Entity(entity);
        }
    }
}
