using System;

namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// Base class of the attributes that declare a validation rule.
    /// </summary>
    public abstract class ValidationAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the severity of a violated rule.
        /// </summary>
        public ValidationLevel ValidationLevel { get; set; } = ValidationLevel.Error;
    }
}
