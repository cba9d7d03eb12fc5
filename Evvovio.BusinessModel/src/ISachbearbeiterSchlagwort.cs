#pragma warning disable 1591

namespace Evvovio.BusinessModel
{
    using Evvovio.Metadata.Attributes;

    /// <summary>
    /// Der Datentyp für ein Schlagwort eines Sachbearbeiters.
    /// </summary>
    [Entity]
    public interface ISachbearbeiterSchlagwort : ISchlagwort
    {
        /// <summary>
        /// Gets or sets das Kürzel des Sachbearbeiters, der mit dem Schlagwort verbunden ist.
        /// </summary>
        [StringLength(3)]
        string SachbearbeiterKürzel { get; set; }

        /// <summary>
        /// Gets or sets der Sachbearbeiter, der mit dem Schlagwort verbunden ist.
        /// </summary>
        [Owner]
        ISachbearbeiter Sachbearbeiter { get; set; }
    }
}
