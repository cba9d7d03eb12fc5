using System;

namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// Declares the metadata of a type.
    /// </summary>
    public sealed class TypeMetadataAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TypeMetadataAttribute"/> class.
        /// </summary>
        /// <param name="label">The label.</param>
        public TypeMetadataAttribute(string label)
        {
            Label = label;
        }

        /// <summary>
        /// Gets the label.
        /// </summary>
        public string Label { get; }

        /// <summary>
        /// Gets or sets the plural label.
        /// </summary>
        public string PluralLabel { get; set; }

        /// <summary>
        /// Gets or sets the short label.
        /// </summary>
        public string ShortLabel { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the type is visible.
        /// </summary>
        public bool IsVisible { get; set; } = true;
    }
}
