#pragma warning disable 1591

namespace Evvovio.BusinessModel
{
    using Evvovio.License;
    using Evvovio.Metadata.Attributes;

    /// <summary>
    /// A user-defined field, for a person.
    /// </summary>
    [Entity]
    [TypeMetadata("Personenfeld", PluralLabel = "Personenfelder")]
    public interface IPersonFreiesFeld : IFreiesFeld
    {
        /// <summary>
        /// Gets or sets die Person, für die das freie Feld bestimmt ist.
        /// </summary>
        [Owner]
        [MemberMetadata("Person")]
        IPerson Person { get; set; }
    }
}
