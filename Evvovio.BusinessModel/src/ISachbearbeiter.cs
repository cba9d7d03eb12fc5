#pragma warning disable 1591

namespace Evvovio.BusinessModel
{
    using System;
    using System.Collections.Generic;
    using Evvovio.Metadata.Attributes;
    using Evvovio.Security;
    using Evvovio.Security.Model;

    /// <summary>
    /// Der Datentyp für einen Sachbearbeiter.
    /// </summary>
    [Entity(IsCached = true)]
    [TypeMetadata("Sachbearbeiter")]
    [DefaultDataRights(DataAction.Read)]
    public interface ISachbearbeiter
    {
        /// <summary>
        /// Gets die ID dieses Sachbearbeiters.
        /// </summary>
        [Required]
        [MemberMetadata("ID", IsVisible = false)]
        int Id { get; }

        /// <summary>
        /// Gets or sets das Kürzel dieser Person.
        /// </summary>
        [StringLength(3)]
        [Required]
        [Unique]
        [MemberMetadata("Kurzbezeichnung", ShortLabel = "Kurz")]
        string Kürzel { get; set; }

        /// <summary>
        /// Gets or sets der Name des Sachbearbeiters.
        /// </summary>
        /// <value>
        /// The name des Sachbearbeiters.
        /// </value>
        [KeywordAttribute]
        [StringLength(50)]
        [MemberMetadata("Name")]
        string Name { get; set; }

        /// <summary>
        /// Gets or sets die Terminalnummer von diesem Sachbearbeiter.
        /// </summary>
        [StringLength(4)]
        [MemberMetadata("Terminalnummer", ShortLabel = "TNr")]
        string Terminalnummer { get; set; }

        /// <summary>
        /// Gets or sets der Personaltyp von diesem Sachbearbeiter (übernimmt ADVDMS).
        /// </summary>
        [StringLength(2)]
        [MemberMetadata("Typ")]
        string Typ { get; set; }

        /// <summary>
        /// Gets or sets der Zugriffsrechtslevel von diesem Sachbearbeiter.
        /// </summary>
        [Required]
        [MemberMetadata("Recht")]
        byte? Recht { get; set; }

        /// <summary>
        /// Gets or sets das Standardkennwort für diesen Sachbearbeiter.
        /// </summary>
        [StringLength(50)]
        [MemberMetadata("Kennwort")]
        string Kennwort { get; set; }

        /// <summary>
        /// Gets or sets die Anzahl der Tage, die ein Kennwort für diesen Benutzer gültig bleiben soll.
        /// </summary>
        [Required]
        [MemberMetadata("Gültigkeitsdauer des Kennwortes")]
        short? KennwortGültigkeitsdauerInTagen { get; set; }

        /// <summary>
        /// Gets or sets das aktuelle Ablaufsdatum des Kennwortes.
        /// </summary>
        [DateTimeAttribute(DateTimeType.UseApplicationType)]
        [MemberMetadata("Ablaufdatum des Kennwortes")]
        DateTime? KennwortAblaufdatum { get; set; }

        /// <summary>
        /// Gets or sets die Anzahl der aktiven Anmeldungen, die dieser Benutzer hat.
        /// </summary>
        [Required]
        [MemberMetadata("Anzahl aktiver Anmeldungen")]
        int? AnzahlAktiverAnmeldungen { get; set; }

        /// <summary>
        /// Gets or sets die Gruppe, in die der Benutzer eingeordnet ist.
        /// </summary>
        [MemberMetadata("Gruppenzuordnung")]
        int? Gruppenzuordnung { get; set; }

        /// <summary>
        /// Gets or sets die statistische Gruppe, in die der Benutzer eingeordnet ist.
        /// </summary>
        [StringLength(15)]
        [MemberMetadata("Statistik-Gruppe")]
        string Gruppe { get; set; }

        /// <summary>
        /// Gets or sets wenn der Datensatz nicht länger gültig ist, wird das Feld mit JN markiert und der Datensatz ist nicht mehr verfügbar.
        /// </summary>
        [MemberMetadata("Inaktiv")]
        bool? IstInaktiv { get; set; }

        /// <summary>
        /// Gets or sets die RAs, die der SB für sich verwenden kann.
        /// </summary>
        [MemberMetadata("Berechtigte RA-Personen")]
        string BerechtigteRaKurzbezeichnungen { get; set; }

        /// <summary>
        /// Gets or sets die zugelassenen Schriftsatztypen des Sachbearbeiters.
        /// Da es sehr viele verschiedene Typen sein können werden sie alle in diesem Feld gespeichert.
        /// Der erste Schriftsatztyp kann als Standardtyp per Doppelklick eingefügt werden.
        /// </summary>
        [StringLength(250)]
        [MemberMetadata("Schriftsatztypen")]
        string BerechtigteSchriftsatztypen { get; set; }

        /// <summary>
        /// Gets or sets any additional info to be sent with an Erv message from this Sachbearbeiter to the Gericht concerned.
        /// </summary>
        [StringLength(100)]
        [MemberMetadata("ERV Info an Gericht")]
        string InfoAnErvGericht { get; set; }

        /// <summary>
        /// Gets die dem Sachbearbeiter zugeordneten Schlagwörter.
        /// </summary>
        [MemberMetadata("Schlagwörter", IsOwner = true)]
        ICollection<ISachbearbeiterSchlagwort> Schlagwörter { get; }
    }
}
