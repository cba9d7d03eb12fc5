namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// Limits the length of a text.
    /// </summary>
    public sealed class StringLengthAttribute : ValidationSchemaAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StringLengthAttribute"/> class.
        /// </summary>
        /// <param name="maximumLength">The maximum length.</param>
        public StringLengthAttribute(int maximumLength)
        {
            MaximumLength = maximumLength;
        }

        /// <summary>
        /// Gets the maximum length.
        /// </summary>
        public int MaximumLength { get; }

        /// <summary>
        /// Gets or sets the minimum length.
        /// </summary>
        public int MinimumLength { get; set; }
    }
}
