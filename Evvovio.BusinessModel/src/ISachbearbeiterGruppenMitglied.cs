#pragma warning disable 1591

namespace Evvovio.BusinessModel
{
    using Evvovio.Metadata.Attributes;

    /// <summary>
    /// Der Datentyp für ein Gruppenmitglied von SB.
    /// </summary>
    [Entity]
    public interface ISachbearbeiterGruppenMitglied
    {
        /// <summary>
        /// Gets die ID dieses Mitglieds.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Gets or sets die Gruppe in der der SB zugehörig ist.
        /// </summary>
        [Owner]
        ISachbearbeiterGruppe Gruppe { get; set; }

        /// <summary>
        /// Gets or sets die Gruppenzugehörigkeit von dem SB.
        /// </summary>
        int GruppeId { get; set; }

        /// <summary>
        /// Gets or sets der Sachbearbeiter.
        /// </summary>
        [Sachbearbeiter]
        [StringLength(3)]
        string Sachbearbeiter { get; set; }
    }
}
