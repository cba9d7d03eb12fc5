using Evvovio.Core;

namespace Evvovio.Metadata.Cloning
{
    /// <summary>
    /// Strategy that creates a duplicate of an object of type <typeparamref name="T"/>.
    /// </summary>
    public class DuplicateCloneStrategy<T> : IDuplicateCloneStrategy<T>
    {
        /// <summary>
        /// <see cref="IMetadataService"/> to use.
        /// </summary>
        private readonly IMetadataService metadataService;

        /// <summary>
        /// Initializes a new instance of the <see cref="DuplicateCloneStrategy{T}"/> class.
        /// </summary>
        /// <param name="metadataService">The <see cref="IMetadataService"/> to use.</param>
        public DuplicateCloneStrategy(IMetadataService metadataService)
        {
            this.metadataService = ArgumentGuard.ThrowIfNull(metadataService, nameof(metadataService));
        }
    }
}
