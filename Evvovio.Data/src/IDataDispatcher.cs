namespace Evvovio.Data;

/// <summary>
/// Reports entities created, modified or deleted by anyone.
/// </summary>
public interface IDataDispatcher
{
    event EventHandler<DataDispatcherEventArgs> ItemCreated;

    event EventHandler<DataDispatcherEventArgs> ItemModified;

    event EventHandler<DataDispatcherEventArgs> ItemDeleted;

    event EventHandler<DataDispatcherEventArgs> DataChanged;
}
