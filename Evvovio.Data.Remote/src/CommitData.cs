namespace Evvovio.Data.Remote
{
    using System.Collections.Generic;

    /// <summary>
    /// A collection of update commands.
    /// </summary>
    public class CommitData
    {
        /// <summary>
        /// Gets the insert operations.
        /// </summary>
        /// <value>
        /// The insert operations.
        /// </value>
        public ICollection<CommitInsertOperation> InsertOperations { get; } = new HashSet<CommitInsertOperation>();

        /// <summary>
        /// Gets the update operations.
        /// </summary>
        /// <value>
        /// The update operations.
        /// </value>
        public ICollection<CommitUpdateOperation> UpdateOperations { get; } = new HashSet<CommitUpdateOperation>();

        /// <summary>
        /// Gets the delete operations.
        /// </summary>
        /// <value>
        /// The delete operations.
        /// </value>
        public ICollection<CommitDeleteOperation> DeleteOperations { get; } = new HashSet<CommitDeleteOperation>();

        /// <summary>
        /// Gets or sets a value indicating whether [write back].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [write back]; otherwise, <c>false</c>.
        /// </value>
        public bool WriteBack { get; set; }
    }
}
