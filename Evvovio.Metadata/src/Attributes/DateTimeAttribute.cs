using System;

namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// Declares which part of a date and time value is used.
    /// </summary>
    public sealed class DateTimeAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DateTimeAttribute"/> class.
        /// </summary>
        /// <param name="type">The part of the value that is used.</param>
        public DateTimeAttribute(DateTimeType type)
        {
            Type = type;
        }

        /// <summary>
        /// Gets the part of the value that is used.
        /// </summary>
        public DateTimeType Type { get; }

        /// <summary>
        /// Gets or sets the date a time value is based on.
        /// </summary>
        public BaseDate BaseDate { get; set; }
    }
}
