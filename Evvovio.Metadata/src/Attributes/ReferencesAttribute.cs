using System;

namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// Marks a member whose value references a member of another entity.
    /// </summary>
    public class ReferencesAttribute : ValidationAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReferencesAttribute"/> class.
        /// </summary>
        /// <param name="aggregateType">The referenced entity type.</param>
        /// <param name="referencedProperty">The referenced member of the entity.</param>
        public ReferencesAttribute(Type aggregateType, string referencedProperty)
        {
            ReferencedType = aggregateType;
            ReferencedProperty = referencedProperty;
        }

        /// <summary>
        /// Gets the referenced entity type.
        /// </summary>
        public Type ReferencedType { get; }

        /// <summary>
        /// Gets the referenced member of the entity.
        /// </summary>
        public string ReferencedProperty { get; }

        /// <summary>
        /// Gets or sets a value indicating whether a value without a referenced entity is allowed.
        /// </summary>
        public bool AllowCustomValue { get; set; }

        /// <summary>
        /// Gets or sets the member of the referenced entity that filters the candidates.
        /// </summary>
        public string FilterProperty { get; set; }

        /// <summary>
        /// Gets or sets the value (or values) that <see cref="FilterProperty"/> must have.
        /// </summary>
        public object FilterValue { get; set; }
    }
}
