namespace Evvovio.Data.Remote
{
    using System;

    /// <summary>
    /// A data dispatcher object identifier. This is a light weight copy of <see cref="IEntityInfo"/> for sending over web sockets.
    /// </summary>
    public class DataDispatcherObjectIdentifier
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public object Id { get; set; }

        /// <summary>
        /// Gets or sets the parent id.
        /// </summary>
        /// <value>
        /// The parent id.
        /// </value>
        public object ParentId { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public string Type { get; set; }

        /// <inheritdoc />
        public override int GetHashCode() => this.Id.GetHashCode() ^ this.Type.GetHashCode(StringComparison.Ordinal);

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Anything not of this type, including null, yields false rather than throwing.
            var other = obj as DataDispatcherObjectIdentifier;

            // The parent id takes part in equality but not in the hash; that is allowed because
            // equal objects still share a hash. A null id or type makes the hash code throw.
            return other != null &&
                object.Equals(this.Id, other.Id) &&
                object.Equals(this.ParentId, other.ParentId) &&
                string.Equals(this.Type, other.Type, StringComparison.Ordinal);
        }
    }
}
