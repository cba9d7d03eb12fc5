using System;

namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// Declares the format of a text.
    /// </summary>
    public sealed class StringFormatAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StringFormatAttribute"/> class.
        /// </summary>
        /// <param name="format">The format.</param>
        public StringFormatAttribute(StringFormat format)
        {
            Format = format;
        }

        /// <summary>
        /// Gets the format.
        /// </summary>
        public StringFormat Format { get; }
    }
}
