/*
 * Declares a cached tariff row with Read as its default data right: a TarifKürzel valid from a
 * date, an upper bound BisBemessung, an optional Verdienst and four optional Steigerung values.
 */
using System;
using Evvovio.Metadata.Attributes;
using Evvovio.Security;
using Evvovio.Security.Model;

namespace Evvovio.BusinessModel
{
    #region ITarif
    [Entity(IsCached = true)]
    [DefaultDataRights(DataAction.Read)]
    [TypeMetadata("Tarif")]
    public interface ITarif
    {
        int Id
        { get; set; }

        [MemberMetadata("Tarif")]
        [StringLength(8)]

        string TarifKürzel
        { get; set; }

        /// <summary>
        /// Date only and non-nullable, so every tariff row has a start date.
        /// </summary>
        [MemberMetadata("Gültig ab")]
        [DateTime(DateTimeType.Date)]
        DateTime GültigAb
        { get; set; }

        // Bis Bemessungsgrundlage
        decimal BisBemessung
        { get; set; }

        decimal? Verdienst
        { get; set; }

        decimal? SteigerungAbBemessung
        { get; set; }

        decimal? SteigerungsIntervall
        { get; set; }

        decimal? SteigerungProIntervall
        { get; set; }

        decimal? SteigerungInPromille
        { get; set; }
        short? Benutzergeändert
        { get; set; }
    }
    #endregion
}
