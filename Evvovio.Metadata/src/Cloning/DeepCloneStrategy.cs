using Evvovio.Core;

namespace Evvovio.Metadata.Cloning
{
    /// <summary>
    /// Strategy that creates a deep clone of an object of type <typeparamref name="T"/>.
    /// </summary>
    public class DeepCloneStrategy<T> : IDeepCloneStrategy<T>
    {
        /// <summary>
        /// <see cref="IMetadataService"/> to use.
        /// </summary>
        private readonly IMetadataService metadataService;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeepCloneStrategy{T}"/> class.
        /// </summary>
        /// <param name="metadataService">The <see cref="IMetadataService"/> to use.</param>
        public DeepCloneStrategy(IMetadataService metadataService)
        {
            this.metadataService = ArgumentGuard.ThrowIfNull(metadataService, nameof(metadataService));
        }
    }
}
