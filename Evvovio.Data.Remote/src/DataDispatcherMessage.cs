namespace Evvovio.Data.Remote
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Data dispatcher message.
    /// </summary>
    public class DataDispatcherMessage
    {
        /// <summary>
        /// Gets or sets the message id.
        /// </summary>
        /// <value>
        /// The message id.
        /// </value>
        public Guid MessageId { get; set; }

        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>
        /// The timestamp.
        /// </value>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Gets the created items.
        /// </summary>
        /// <value>
        /// The created items.
        /// </value>
        public ISet<DataDispatcherObjectIdentifier> CreatedItems { get; set; } = new HashSet<DataDispatcherObjectIdentifier>();

        /// <summary>
        /// Gets the modified items.
        /// </summary>
        /// <value>
        /// The modified items.
        /// </value>
        public ISet<DataDispatcherObjectIdentifier> ModifiedItems { get; set; } = new HashSet<DataDispatcherObjectIdentifier>();

        /// <summary>
        /// Gets the deleted ids.
        /// </summary>
        /// <value>
        /// The deleted ids.
        /// </value>
        public ISet<DataDispatcherObjectIdentifier> DeletedItems { get; set; } = new HashSet<DataDispatcherObjectIdentifier>();

        /// <inheritdoc />
        public override int GetHashCode() => HashCode.Combine(this.MessageId);

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Two messages are equal when their message ids match, whatever their item sets hold,
            // so a set of messages keeps only one message per id.
            var other = obj as DataDispatcherMessage;

            // This matches the hash code, which also uses only the message id; adding a field here
            // without adding it to the hash would break hashed collections.
            return other != null && other.MessageId == this.MessageId;
        }
    }
}
