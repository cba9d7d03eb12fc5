/*
 * Adds flat, numbered members to ILeistung, which the interface also inherits: three
 * Sachbearbeiter slots of five members each and three Barauslage slots of six. Every slot uses the
 * same member names apart from the digit.
 */
using Evvovio.Metadata.Attributes;

namespace Evvovio.BusinessModel
{
    /// <summary>
    /// Die flachen Spalten einer Leistung für ältere Zusatzprogramme: je drei Sachbearbeiter und Barauslagen, befüllt
    /// aus <see cref="ILeistung.Sachbearbeiter" /> und <see cref="ILeistung.Barauslagen" />.
    /// </summary>
    [Extends(typeof(ILeistung))]
    public interface ILeistungErweiterungSonderprogramme : ILeistung
    {
        /// <summary>
        /// In each Sachbearbeiter slot the two times are strings and Honorar is a nullable decimal,
        /// so an unused slot can hold null in every member.
        /// </summary>
        string Sachbearbeiter1 { get; set; }
        string Sachbearbeiter1FürSachbearbeiter { get; set; }
        string Sachbearbeiter1ZeitVerrechenbar { get; set; }
        string Sachbearbeiter1ZeitNichtVerrechenbar { get; set; }
        decimal? Sachbearbeiter1Honorar { get; set; }

        string Sachbearbeiter2 { get; set; }
        string Sachbearbeiter2FürSachbearbeiter { get; set; }
        string Sachbearbeiter2ZeitVerrechenbar { get; set; }
        string Sachbearbeiter2ZeitNichtVerrechenbar { get; set; }
        decimal? Sachbearbeiter2Honorar { get; set; }

        string Sachbearbeiter3 { get; set; }
        string Sachbearbeiter3FürSachbearbeiter { get; set; }
        string Sachbearbeiter3ZeitVerrechenbar { get; set; }
        string Sachbearbeiter3ZeitNichtVerrechenbar { get; set; }
        decimal? Sachbearbeiter3Honorar { get; set; }

        /// <summary>
        /// In each Barauslage slot, UStSatz, Betrag and Lokalwährungsbetrag are nullable decimals
        /// and Ansprechbar is a nullable bool. Art and Lokalwährungszeichen are strings, so every
        /// member can stay null in an unused slot.
        /// </summary>
        string Barauslage1Art { get; set; }
        decimal? Barauslage1UStSatz { get; set; }
        bool? Barauslage1Ansprechbar { get; set; }
        decimal? Barauslage1Betrag { get; set; }
        decimal? Barauslage1Lokalwährungsbetrag { get; set; }
        string Barauslage1Lokalwährungszeichen { get; set; }

        string Barauslage2Art { get; set; }
        decimal? Barauslage2UStSatz { get; set; }
        bool? Barauslage2Ansprechbar { get; set; }
        decimal? Barauslage2Betrag { get; set; }
        decimal? Barauslage2Lokalwährungsbetrag { get; set; }
        string Barauslage2Lokalwährungszeichen { get; set; }

        string Barauslage3Art { get; set; }
        decimal? Barauslage3UStSatz { get; set; }
        bool? Barauslage3Ansprechbar { get; set; }
        decimal? Barauslage3Betrag { get; set; }
        decimal? Barauslage3Lokalwährungsbetrag { get; set; }
        string Barauslage3Lokalwährungszeichen { get; set; }
    }
}
