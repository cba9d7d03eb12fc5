/*
 * Holds cached calculation rows, each for a Kürzel and a Tarif from a GültigAb date, giving a
 * Bemessung, a Verdienst, a Stundenkennzeichen and Einheitssatz markers. Unlike its neighbours it
 * has no TypeMetadata or MemberMetadata, only length limits and a date marker.
 */
using System;
using System.Linq.Expressions;
using Evvovio.Metadata.Attributes;
using Evvovio.Security;
using Evvovio.Security.Model;
using Evvovio.Validation;
using Evvovio.Core;

namespace Evvovio.BusinessModel
{
    [Entity(IsCached=true)]
    [DefaultDataRights(DataAction.Read)]
    public interface ILeistungBerechnung
    {
        int Id { get; }

        [StringLength(10)]
        string Kürzel { get; set; }

        [StringLength(12)]
        string Tarif { get; set; }

        /// <summary>
        /// Marked as date only and not nullable, so every row has a start date.
        /// </summary>
        [DateTime(Evvovio.Metadata.Attributes.DateTimeType.Date)]
        DateTime GültigAb { get; set; }

        decimal? Bemessung { get; set; }

        decimal? Verdienst { get; set; }

        [StringLength(1)]
        string Stundenkennzeichen { get; set; }

        /// <summary>
        /// Same enum as ILeistung.Einheitssatz, used here twice for the marker and for the
        /// suggested value.
        /// </summary>
        EinheitssatzKennzeichen? Einheitssatzkennzeichen { get; set; }

        EinheitssatzKennzeichen? EinheitssatzVorschlag { get; set; }

        short? Benutzergeändert { get; set; }
    }
}
