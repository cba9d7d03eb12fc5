using System;

namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// Declares the metadata of a member.
    /// </summary>
    public sealed class MemberMetadataAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MemberMetadataAttribute"/> class.
        /// </summary>
        /// <param name="label">The label.</param>
        public MemberMetadataAttribute(string label)
        {
            Label = label;
        }

        /// <summary>
        /// Gets the label.
        /// </summary>
        public string Label { get; }

        /// <summary>
        /// Gets or sets the short label.
        /// </summary>
        public string ShortLabel { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the member is visible.
        /// </summary>
        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the member is read-only.
        /// </summary>
        public bool IsReadonly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the member owns the referenced entities.
        /// </summary>
        public bool IsOwner { get; set; }
    }
}
