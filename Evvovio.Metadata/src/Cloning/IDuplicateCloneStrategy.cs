namespace Evvovio.Metadata.Cloning
{
    /// <summary>
    /// Strategy that creates a duplicate of an object of type <typeparamref name="T"/>.
    /// </summary>
    public interface IDuplicateCloneStrategy<T>
    {
    }
}
