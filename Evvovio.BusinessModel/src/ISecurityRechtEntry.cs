#pragma warning disable 1591

namespace Evvovio.BusinessModel
{
    using System;
    using Evvovio.Metadata.Attributes;

    /// <summary>
    /// Der Datentyp für einen Eintrag eines Security-Rechts.
    /// </summary>
    [Entity]
    public interface ISecurityRechtEntry
    {
        /// <summary>
        /// Gets die ID des Eintrages.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Gets or sets der Security-Bereich der berechtigt oder verweigert wird.
        /// </summary>
        Guid? SecurityBereichId { get; set; }

        /// <summary>
        /// Gets or sets die Id des berechtigten Rechtes.
        /// </summary>
        int? Recht { get; set; }

        /// <summary>
        /// Gets or sets das Sb-Kürzel dem berechtigt oder verweigert wird.
        /// </summary>
        [Sachbearbeiter]
        [StringLength(3)]
        string Sachbearbeiter { get; set; }

        /// <summary>
        /// Gets or sets die Sb-Gruppen-Id dem berechtigt oder verweigert wird.
        /// </summary>
        int? GruppeId { get; set; }

        /// <summary>
        /// Gets or sets die Sachbearbeitergruppe, dem berechtigt oder verweigert wird.
        /// </summary>
        ISachbearbeiterGruppe Gruppe { get; set; }

        /// <summary>
        /// Gets or sets ob die Berechtigung zugelassen wird.
        /// </summary>
        bool? Zulassen { get; set; }

        /// <summary>
        /// Gets or sets ob die Berechtigung verweigert wird.
        /// </summary>
        bool? Verweigern { get; set; }
    }
}
