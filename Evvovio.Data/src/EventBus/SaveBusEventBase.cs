using Evvovio.Core;
using Evvovio.Core.EventBus;

namespace Evvovio.Data.EventBus;

/// <summary>
/// A save of a data context as an event bus event, over the save's <see cref="SaveEventArgs"/>.
/// </summary>
public abstract class SaveBusEventBase : BusEventBase
{
    protected SaveBusEventBase(SaveEventArgs saveEventArgs)
    {
        this.SaveEventArgs = ArgumentGuard.ThrowIfNull(saveEventArgs, nameof(saveEventArgs));
    }

    public IDataContext DataContext => this.SaveEventArgs.DataContext;

    public IEnumerable<object> CreatedObjects => this.SaveEventArgs.CreatedObjects;

    public IEnumerable<object> ModifiedObjects => this.SaveEventArgs.ModifiedObjects;

    public IEnumerable<object> DeletedObjects => this.SaveEventArgs.DeletedObjects;

    /// <inheritdoc cref="Data.SaveEventArgs.LogicalModifiedObjects"/>
    public IEnumerable<object> LogicalModifiedObjects => this.SaveEventArgs.LogicalModifiedObjects;

    protected SaveEventArgs SaveEventArgs { get; }
}
