using System;

namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// Marks a member that holds keywords.
    /// </summary>
    public sealed class KeywordAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the name of the keyword field.
        /// </summary>
        public string FieldName { get; set; }
    }
}
