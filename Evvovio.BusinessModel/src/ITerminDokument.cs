using Evvovio.Metadata.Attributes;
using Evvovio.Security;
using Evvovio.Security.Model;

namespace Evvovio.BusinessModel
{
    #region ...
    /// <summary>
    /// Business-Entity-Interface für Termin-Dokument-Verweise
    /// </summary>
    [Entity]
    [TypeMetadata("Termin Dokument", PluralLabel = "Termin Dokumente")]
    public interface ITerminDokument
    {
        /// <summary>
        /// Eindeutige Nummer
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Darf in der GUI nie editierbar sein, sonst gäbe es Probleme beim Propagieren der ParentPropertyEditLevels im OutputModel!
        /// </summary>
        int? TerminId { get; set; }

        /// <summary>
        /// Termin-Owner:
        /// Zielbasierte Suche nach Termin-Dokumenten funktioniert derzeit nur mit dem Owner!
        /// </summary>
        [Owner]
        ITermin Termin { get; set; }

        /// <summary>
        /// DokumentId is nullable, so a reference row can exist without a document.
        /// </summary>
        int? DokumentId { get; set; }

        /// <summary>
        /// Dokument is not marked as owner, so the Termin link is the only one that governs
        /// ownership.
        /// </summary>
        IDokument Dokument { get; set; }
    }
    #endregion
}
