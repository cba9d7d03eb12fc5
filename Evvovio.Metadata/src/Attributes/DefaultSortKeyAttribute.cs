using System;

namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// Declares the member a type is sorted by default.
    /// </summary>
    public sealed class DefaultSortKeyAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultSortKeyAttribute"/> class.
        /// </summary>
        /// <param name="memberName">The name of the member to sort by.</param>
        public DefaultSortKeyAttribute(string memberName)
        {
            MemberName = memberName;
        }

        /// <summary>
        /// Gets the name of the member to sort by.
        /// </summary>
        public string MemberName { get; }

        /// <summary>
        /// Gets or sets the sort direction.
        /// </summary>
        public SortDirection Direction { get; set; }
    }
}
