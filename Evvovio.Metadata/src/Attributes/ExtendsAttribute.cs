using System;

namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// Marks a type whose members extend another entity type.
    /// </summary>
    public sealed class ExtendsAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendsAttribute"/> class.
        /// </summary>
        /// <param name="extendedType">The extended type.</param>
        public ExtendsAttribute(Type extendedType)
        {
            ExtendedType = extendedType;
        }

        /// <summary>
        /// Gets the extended type.
        /// </summary>
        public Type ExtendedType { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the type is visible to external callers.
        /// </summary>
        public bool IsVisibleExternal { get; set; }
    }
}
