using System;

namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// Declares the offset between the position in a list and the stored value.
    /// </summary>
    public sealed class ListOffsetAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ListOffsetAttribute"/> class.
        /// </summary>
        /// <param name="offset">The offset.</param>
        public ListOffsetAttribute(int offset)
        {
            Offset = offset;
        }

        /// <summary>
        /// Gets the offset.
        /// </summary>
        public int Offset { get; }
    }
}
