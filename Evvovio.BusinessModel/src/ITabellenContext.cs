/*
 * Contract for a disposable data context that exposes the table entity sets as IQueryables; two of
 * them are marked obsolete in favour of an entity cache.
 */
using Evvovio.Data;
using System;
using System.Linq;

namespace Evvovio.BusinessModel;

public interface ITabellenContext : IDataContext, IDisposable
{
    IQueryable<ISachbearbeiter> Sachbearbeiter { get; }
    [Obsolete("Use EntityCache instead. If you really need the latest entries use Query<IKürzel>()")]
    IQueryable<IKürzel> Kürzel { get; }
    IQueryable<IVorgabe> Vorgaben { get; }
    IQueryable<IInternational> Internationale { get; }
    [Obsolete("Use EntityCache instead. If you really need the latest entries use Query<INormal>()")]
    IQueryable<INormal> Normale { get; }
    IQueryable<IStundensatz> Stundensätze { get; }
    IQueryable<IStundensatzGruppenMitglieder> StundensatzGruppenMitglieder { get; }
    IQueryable<IListeBarauslagen> ListeBarauslagen { get; }

    IQueryable<ILeistungAuswahl> LeistungenAuswahl { get; }
    IQueryable<ILeistungAuswahlSprache> LeistungenAuswahlSprache { get; }
    IQueryable<ILeistungBerechnung> LeistungenBerechnung { get; }

    IQueryable<ITarif> Tarife { get; }

    IQueryable<ISecurityRecht> SecurityRechte { get; }
    IQueryable<ISecurityBereich> SecurityBereiche { get; }

    IQueryable<IStandort> Standorte { get; }

    IQueryable<IWährung> Währungen { get; }

    IQueryable<ISachbearbeiterZusatz> SachbearbeiterZusätze { get; }

    IQueryable<ISachbearbeiterGruppe> SachbearbeiterGruppen { get; }

    IQueryable<IOption> Optionen { get; }

    /// <summary>
    /// Default member derived from Internationale: entries whose Kürzel starts with "~~" are left
    /// out, so "~~AB" is excluded while "AB" is kept. Being a query, the filter runs wherever the
    /// resulting IQueryable is enumerated.
    /// </summary>
    IQueryable<IInternational> Staaten => Internationale.Where(x => !x.Kürzel.StartsWith("~~"));
}
