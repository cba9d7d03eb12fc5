#pragma warning disable 1591

namespace Evvovio.BusinessModel
{
    using Evvovio.Metadata.Attributes;

    /// <summary>
    /// Der Datentyp für ein Person-Schlagwort.
    /// </summary>
    [Entity]
    public interface IPersonSchlagwort : ISchlagwort
    {
        /// <summary>
        /// Gets or sets die mit diesem Schlagwort verbundene Person.
        /// </summary>
        IPerson Person { get; set; }

        /// <summary>
        /// Gets or sets die Id der Person, die mit diesem Schlagwortdatensatz verbunden ist.
        /// </summary>
        int PersonId { get; set; }
    }
}
