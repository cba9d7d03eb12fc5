namespace Evvovio.Data;

/// <summary>
/// Creates data contexts and relays the save events of the contexts it created.
/// </summary>
public interface IDataContextFactory
{
    event EventHandler<BeforeSaveEventArgs> Saving;

    event EventHandler<SaveEventArgs> Saved;

    IDataContext CreateContext();

    /// <summary>
    /// Gets whether the contexts of this factory store entities of the given type.
    /// </summary>
    bool SupportsEntityType(Type type);
}
