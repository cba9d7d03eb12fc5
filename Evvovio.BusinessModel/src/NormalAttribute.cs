using Evvovio.Metadata.Attributes;

namespace Evvovio.BusinessModel
{
    /// <summary>
    /// Specifies that a property is a foregin key to the key for an instance of <see cref="INormal"/> assigned to a specific Art.
    /// </summary>
    public sealed class NormalAttribute : ReferencesAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NormalAttribute"/> class.
        /// </summary>
        /// <param name="normalArt">The Art of the <see cref="INormal"/>.</param>
        /// <param name="referencedProperty">The referenced member of the target entity.</param>
        public NormalAttribute(string normalArt, string referencedProperty)
            : base(typeof(INormal), referencedProperty)
        {
            // The reference is filtered on INormal.Art; only INormal entries with the given Art
            // are valid targets of the marked property.
            FilterProperty = nameof(INormal.Art);
            FilterValue = normalArt;
        }
    }
}
