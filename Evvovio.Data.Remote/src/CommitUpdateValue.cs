namespace Evvovio.Data.Remote
{
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// A commit update value.
    /// </summary>
    public class CommitUpdateValue
    {
        /// <summary>
        /// Gets or sets the property path.
        /// </summary>
        /// <value>
        /// The property path.
        /// </value>
        public string PropertyPath { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public object Value { get; set; }

        /// <summary>
        /// Gets the property infos containing <see cref="EntityRelationHasManyAttribute"/> or <see cref="CompositionAttribute"/> from the root of the current type to the collection property.
        /// </summary>
        /// <value>
        /// The properties.
        /// </value>
        public IList<PropertyInfo> Properties { get; } = new List<PropertyInfo>();
    }
}
