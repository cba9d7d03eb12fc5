namespace Evvovio.Metadata.Cloning
{
    /// <summary>
    /// Strategy that creates a shallow clone of an object of type <typeparamref name="T"/>.
    /// </summary>
    public interface IShallowCloneStrategy<T>
    {
    }
}
