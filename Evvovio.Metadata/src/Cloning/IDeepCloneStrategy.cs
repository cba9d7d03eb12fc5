namespace Evvovio.Metadata.Cloning
{
    /// <summary>
    /// Strategy that creates a deep clone of an object of type <typeparamref name="T"/>.
    /// </summary>
    public interface IDeepCloneStrategy<T>
    {
    }
}
