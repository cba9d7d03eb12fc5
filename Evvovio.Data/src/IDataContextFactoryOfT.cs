namespace Evvovio.Data;

/// <summary>
/// A data context factory whose contexts are of type <typeparamref name="T"/>.
/// </summary>
public interface IDataContextFactory<out T> : IDataContextFactory
    where T : IDataContext
{
    new T CreateContext();
}
