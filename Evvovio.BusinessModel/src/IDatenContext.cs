/*
 * Contract for a disposable data context that exposes each business entity set as an IQueryable,
 * so callers compose LINQ queries against it rather than load whole tables.
 */
using Evvovio.BusinessModel.Extensions;
using Evvovio.Data;
using System;
using System.Linq;

namespace Evvovio.BusinessModel
{
    public interface IDatenContext : IDataContext, IDisposable
    {
        IQueryable<IAkt> Akten { get; }
        IQueryable<IAktZusatz> AktZusätze { get; }

        IQueryable<IPerson> Personen { get; }
        IQueryable<IPersonSchlagwort> PersonenSchlagwörter { get; }

        IQueryable<IDokument> Dokumente { get; }
        IQueryable<IDmsSettings> DmsSettings { get; }
        IQueryable<IDmsElement> DmsElemente { get; }

        IQueryable<IZusatz> Zusätze { get; }
        IQueryable<IIdent> Idents { get; }

        IQueryable<ITermin> Termine { get; }

        IQueryable<ILeistung> LeistungenInklusiveVorlagen { get; }
        /// <summary>
        /// Default interface member: implementers supply only LeistungenInklusiveVorlagen, and this
        /// set is derived from it through ExcludeVorlagen, so both sets query the same source.
        /// </summary>
        IQueryable<ILeistung> LeistungenOhneVorlagen => LeistungenInklusiveVorlagen.ExcludeVorlagen();

        IQueryable<IOffenerPosten> OffenePosten { get; }

        IQueryable<IAktBeteiligter> AktBeteiligte { get; }

        IQueryable<IVorerfassteBarauslagen> VorerfassteBarauslagen { get; }
        IQueryable<IVorerfassteRechnung> VorerfassteRechnungen { get; }

        IQueryable<IForderung> Forderungen { get; }
        IQueryable<ITitel> Titel { get; }
        IQueryable<IBetreibung> BetreibungenInklusiveVorlagen { get; }
        /// <summary>
        /// Unlike the Leistungen pair, both Betreibung sets are abstract, so each implementation
        /// must supply the filtered set itself.
        /// </summary>
        IQueryable<IBetreibung> BetreibungenOhneVorlagen { get; }
        IQueryable<IZahlung> Zahlungen { get; }

        IQueryable<IVorerfassteLeistung> VorerfassteLeistungen { get; }
        IQueryable<IVorerfassteLeistungZeit> VorerfassteLeistungZeiten { get; }
        IQueryable<IVorerfassteLeistungFilter> VorerfassteLeistungFilter { get; }

        IQueryable<ILetzteAktenkuerzel> LetzteAktenkuerzel { get; }
        IQueryable<ILetzteLeistungskuerzel> LetzteLeistungskuerzel { get; }
    }
}
