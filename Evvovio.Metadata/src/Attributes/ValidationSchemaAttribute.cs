namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// Base class of the validation attributes that can also be applied to the database schema.
    /// </summary>
    public abstract class ValidationSchemaAttribute : ValidationAttribute
    {
        /// <summary>
        /// Gets or sets a value indicating whether the rule is applied to the database schema.
        /// </summary>
        public bool ApplyToSchema { get; set; } = true;
    }
}
