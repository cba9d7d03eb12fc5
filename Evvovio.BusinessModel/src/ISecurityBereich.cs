#pragma warning disable 1591

namespace Evvovio.BusinessModel
{
    using System;
    using Evvovio.Metadata.Attributes;
    using Evvovio.Security;

    /// <summary>
    /// Der Datentyp für einen Security-Bereich.
    /// </summary>
    [Entity]
    [HasNoDataRights(IsReadonly = true)]
    public interface ISecurityBereich
    {
        /// <summary>
        /// Gets die ID dieses Bereiches.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Gets or sets die Access-Control-Liste der Security-Rechte.
        /// </summary>
        Guid ACLID { get; set; }

        /// <summary>
        /// Gets or sets ein für die Sortierung verwendete Code.
        /// </summary>
        int? Reihung { get; set; }

        /// <summary>
        /// Gets or sets die deutsche Bezeichnung des Bereiches.
        /// </summary>
        [StringLength(100)]
        string Bezeichnung { get; set; }

        /// <summary>
        /// Gets or sets die englische Bezeichnung des Bereiches.
        /// </summary>
        [StringLength(100)]
        string BezeichnungEnglisch { get; set; }

        /// <summary>
        /// Gets or sets eine kurze Beschreibung, wofür der Bereich verwendet wird.
        /// </summary>
        string Memo { get; set; }
    }
}
