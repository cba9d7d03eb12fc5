using Evvovio.Core;

namespace Evvovio.Metadata.Cloning
{
    /// <summary>
    /// Service implementation for <see cref="ICloneService"/>.
    /// </summary>
    public class CloneService : ICloneService
    {
        /// <summary>
        /// <see cref="IMetadataService"/> to use.
        /// </summary>
        private readonly IMetadataService metadataService;

        /// <summary>
        /// Initializes a new instance of the <see cref="CloneService"/> class.
        /// </summary>
        /// <param name="metadataService">The <see cref="IMetadataService"/> to use.</param>
        public CloneService(IMetadataService metadataService)
        {
            ArgumentGuard.ThrowIfNull(metadataService, nameof(metadataService));
            // The same metadata service is passed to every strategy created by this instance.
            this.metadataService = metadataService;
        }

        /// <inheritdoc/>
        public ICloneStrategyChooser<T> Clone<T>()
        {
            return new CloneStrategyChooser<T>(this.metadataService);
        }

        /// <inheritdoc/>
        public IDuplicateCloneStrategy<T> Duplicate<T>()
        {
            return new DuplicateCloneStrategy<T>(this.metadataService);
        }

        /// <summary>
        /// Each Clone call creates a new chooser, and each choice creates a new strategy, so no
        /// state is shared between calls.
        /// </summary>
        private class CloneStrategyChooser<T> : ICloneStrategyChooser<T>
        {
            /// <summary>
            /// <see cref="IMetadataService"/> to use.
            /// </summary>
            private readonly IMetadataService metadataService;

            /// <summary>
            /// Initializes a new instance of the <see cref="CloneStrategyChooser{T}"/> class.
            /// </summary>
            /// <param name="metadataService">The <see cref="IMetadataService"/> to use.</param>
            public CloneStrategyChooser(IMetadataService metadataService)
            {
                ArgumentGuard.ThrowIfNull(metadataService, nameof(metadataService));
                this.metadataService = metadataService;
            }

            /// <inheritdoc/>
            public IDeepCloneStrategy<T> Deep()
            {
                return new DeepCloneStrategy<T>(this.metadataService);
            }

            /// <inheritdoc/>
            public IShallowCloneStrategy<T> Shallow()
            {
                return new ShallowCloneStrategy<T>(this.metadataService);
            }
        }
    }
}
