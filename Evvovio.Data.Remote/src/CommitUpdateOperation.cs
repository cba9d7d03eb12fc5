namespace Evvovio.Data.Remote
{
    using System.Collections.Generic;

    /// <summary>
    /// A commit update operation.
    /// </summary>
    public class CommitUpdateOperation
    {
        /// <summary>
        /// Gets or sets the object id.
        /// </summary>
        /// <value>
        /// The object id.
        /// </value>
        public object ObjectId { get; set; }

        /// <summary>
        /// Gets or sets the full type name (incl. all generic parameter types).
        /// </summary>
        /// <value>
        /// The type name.
        /// </value>
        public string TypeName { get; set; }

        /// <summary>
        /// Gets the update values.
        /// </summary>
        /// <value>
        /// The updates.
        /// </value>
        public ICollection<CommitUpdateValue> UpdateValues { get; } = new HashSet<CommitUpdateValue>();

        /// <summary>
        /// Gets the update collections.
        /// </summary>
        /// <value>
        /// The update has manies.
        /// </value>
        public ICollection<CommitCollectionUpdate> UpdateCollections { get; } = new HashSet<CommitCollectionUpdate>();
    }
}
