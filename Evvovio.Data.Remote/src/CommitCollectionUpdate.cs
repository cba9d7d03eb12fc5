namespace Evvovio.Data.Remote
{
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// A collection update for commit.
    /// </summary>
    public class CommitCollectionUpdate
    {
        /// <summary>
        /// Gets or sets the property path.
        /// </summary>
        /// <value>
        /// The property path.
        /// </value>
        public string PropertyPath { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is cleared.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is cleared; otherwise, <c>false</c>.
        /// </value>
        public bool IsCleared { get; set; }

        /// <summary>
        /// Gets the property infos containing <see cref="EntityRelationHasManyAttribute"/> or <see cref="CompositionAttribute"/> from the root of the current type to the collection property.
        /// </summary>
        /// <value>
        /// The properties.
        /// </value>
        public IList<PropertyInfo> Properties { get; } = new List<PropertyInfo>();

        /// <summary>
        /// Gets the added objects.
        /// </summary>
        /// <value>
        /// The added objects.
        /// </value>
        public ISet<object> AddedObjects { get; set; } = new HashSet<object>();

        /// <summary>
        /// Gets the added ids.
        /// </summary>
        /// <value>
        /// The added ids.
        /// </value>
        public ISet<object> AddedIds { get; set; } = new HashSet<object>();

        /// <summary>
        /// Gets the removed ids.
        /// </summary>
        /// <value>
        /// The removed ids.
        /// </value>
        public ISet<object> RemovedIds { get; set; } = new HashSet<object>();
    }
}
