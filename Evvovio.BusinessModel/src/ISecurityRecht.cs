#pragma warning disable 1591

namespace Evvovio.BusinessModel
{
    using System;
    using Evvovio.Metadata.Attributes;

    /// <summary>
    /// Der Datentyp für ein Security-Recht.
    /// </summary>
    [Entity]
    public interface ISecurityRecht
    {
        /// <summary>
        /// Gets die ID des Eintrages.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Gets das Recht-ID.
        /// </summary>
        int RechtId { get; }

        /// <summary>
        /// Gets or sets der Id des Security-Bereichs dieses Rechts.
        /// </summary>
        Guid? SecurityBereichId { get; set; }

        /// <summary>
        /// Gets or sets das Kriterium.
        /// </summary>
        [StringLength(50)]
        string Bedingung { get; set; }

        /// <summary>
        /// Gets or sets die deutsche Bezeichnung des Rechts.
        /// </summary>
        [StringLength(80)]
        string BezeichnungDeutsch { get; set; }

        /// <summary>
        /// Gets or sets die englische Bezeichnung des Rechts.
        /// </summary>
        [StringLength(80)]
        string BezeichnungEnglisch { get; set; }

        /// <summary>
        /// Gets or sets der Name des Security-Recht Bereiches, das erforderlich ist, um dieses Recht zu verwenden.
        /// </summary>
        [StringLength(50)]
        string ErforderlichFürRecht { get; set; }

        /// <summary>
        /// Gets or sets der Modul-Kürzel dieses Rechtes.
        /// </summary>
        [StringLength(150)]
        string ModuleKürzel { get; set; }

        /// <summary>
        /// Gets or sets der Kanzlei-Kürzel dieses Rechtes.
        /// </summary>
        [StringLength(150)]
        string Kanzlei { get; set; }

        /// <summary>
        /// Gets or sets eine ID eines DMS-Eigenschaftsbereiches.
        /// </summary>
        int? Dms { get; set; }
    }
}
