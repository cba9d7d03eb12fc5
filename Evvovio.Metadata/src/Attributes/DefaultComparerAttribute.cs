using System;

namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// Declares the comparer used for a member by default.
    /// </summary>
    public sealed class DefaultComparerAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultComparerAttribute"/> class.
        /// </summary>
        /// <param name="comparerType">The type of the comparer.</param>
        /// <param name="usage">What the comparer is used for.</param>
        public DefaultComparerAttribute(Type comparerType, ComparerUsage usage)
        {
            ComparerType = comparerType;
            Usage = usage;
        }

        /// <summary>
        /// Gets the type of the comparer.
        /// </summary>
        public Type ComparerType { get; }

        /// <summary>
        /// Gets what the comparer is used for.
        /// </summary>
        public ComparerUsage Usage { get; }
    }
}
