using System;

namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// Marks an entity type.
    /// </summary>
    public sealed class EntityAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets a value indicating whether the entities are cached.
        /// </summary>
        public bool IsCached { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether changes of the entities are dispatched.
        /// </summary>
        public bool IsDispatched { get; set; }
    }
}
