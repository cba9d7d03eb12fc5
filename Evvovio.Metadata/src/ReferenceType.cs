namespace Evvovio.Metadata
{
    /// <summary>
    /// How a member references another type with metadata.
    /// </summary>
    public enum ReferenceType
    {
        /// <summary>
        /// The member references no type with metadata.
        /// </summary>
        None,

        /// <summary>
        /// The member references a single instance.
        /// </summary>
        Single,

        /// <summary>
        /// The member is a collection of references.
        /// </summary>
        Multiple,
    }
}
