namespace Evvovio.Metadata.Cloning
{
    /// <summary>
    /// Chooses between a deep and a shallow clone.
    /// </summary>
    public interface ICloneStrategyChooser<T>
    {
        /// <summary>
        /// Gets the deep clone strategy.
        /// </summary>
        IDeepCloneStrategy<T> Deep();

        /// <summary>
        /// Gets the shallow clone strategy.
        /// </summary>
        IShallowCloneStrategy<T> Shallow();
    }
}
