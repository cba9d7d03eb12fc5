namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// Marks a member whose value is unique. Members sharing a <see cref="Name"/> are unique together.
    /// </summary>
    public sealed class UniqueAttribute : ValidationSchemaAttribute
    {
        /// <summary>
        /// Gets or sets the name of the unique index.
        /// </summary>
        public string Name { get; set; }
    }
}
