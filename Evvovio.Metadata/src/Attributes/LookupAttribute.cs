using System;

namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// Declares the member shown when a type is looked up, per language ("de:Text"), with the members for other languages.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class LookupAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LookupAttribute"/> class.
        /// </summary>
        /// <param name="member">The member shown.</param>
        /// <param name="translations">The members for other languages.</param>
        public LookupAttribute(string member, string[] translations = null)
        {
            Member = member;
            Translations = translations;
        }

        /// <summary>
        /// Gets the member shown.
        /// </summary>
        public string Member { get; }

        /// <summary>
        /// Gets the members for other languages.
        /// </summary>
        public string[] Translations { get; }
    }
}
