namespace Evvovio.Metadata.Cloning
{
    /// <summary>
    /// Creates copies of objects along their metadata.
    /// </summary>
    public interface ICloneService
    {
        /// <summary>
        /// Chooses how an object of type <typeparamref name="T"/> is cloned.
        /// </summary>
        ICloneStrategyChooser<T> Clone<T>();

        /// <summary>
        /// Gets the strategy that duplicates an object of type <typeparamref name="T"/>.
        /// </summary>
        IDuplicateCloneStrategy<T> Duplicate<T>();
    }
}
