namespace Evvovio.Data.EntityFrameworkCore
{
    /// <summary>
    /// An entity whose navigations are loaded lazily through a loader it holds.
    /// </summary>
    public interface ILazyLoaderEntity
    {
        /// <summary>
        /// Drops the lazy loader, so the entity no longer loads through its context.
        /// </summary>
        void RemoveLazyLoader();
    }
}
