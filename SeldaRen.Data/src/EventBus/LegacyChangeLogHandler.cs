/*
 * For each save made by a known Sachbearbeiter, it upserts one ILetzteAktenkuerzel row per changed
 * Akt and one ILetzteLeistungskuerzel row per distinct Leistung short code. All rows get the same
 * local time and are saved in the event's own data context.
 */
using System;
using System.Linq;
using Evvovio.BusinessModel;
using Evvovio.Common;
using Evvovio.Core.Logging;
using Evvovio.Data.EventBus;
using Serilog;

namespace SeldaRen.Data.EventBus;

/// <summary>
/// After saving, records for the legacy program which Akten and Leistungen the user changed last
/// (<see cref="ILetzteAktenkuerzel"/>, <see cref="ILetzteLeistungskuerzel"/>).
/// </summary>
public class LegacyChangeLogHandler : EvvovioEventBusHandler<AfterSaveEvent>
{
	private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();

	public LegacyChangeLogHandler(IServiceProvider serviceProvider)
		: base(serviceProvider)
	{
	}

	public override void Process(AfterSaveEvent busEvent, string? sachbearbeiter)
	{
		using var logscope = Log.LogScope(nameof(Process));

		// Without an event or a Sachbearbeiter there is no row key, so nothing is recorded.
		if (busEvent is null || string.IsNullOrEmpty(sachbearbeiter))
		{
			return;
		}

		// Created and logically modified objects both count as changes.
		var changed = busEvent.CreatedObjects.Concat(busEvent.LogicalModifiedObjects).ToList();
		var akten = changed.OfType<IAkt>().Distinct().ToList();
		// Leistungen with no short code are dropped and duplicate codes collapse, so two
		// Leistungen with the same code give one row.
		var leistungsKürzel = changed.OfType<ILeistung>().Select(x => x.LeistungKurz).Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList();
		if (akten.Count == 0 && leistungsKürzel.Count == 0)
		{
			return;
		}

		var context = busEvent.DataContext;
		// One timestamp is shared by all rows of this save.
		var now = DateTime.Now;
		foreach (var akt in akten)
		{
			// An existing row for this user and Akt is reused, so only its date moves; otherwise a
			// new row is created.
			var entry = context.Query<ILetzteAktenkuerzel>().FirstOrDefault(x => x.Sachbearbeiter == sachbearbeiter && x.AktId == akt.Id)
				?? context.Create<ILetzteAktenkuerzel>();
			entry.Sachbearbeiter = sachbearbeiter;
			entry.Akt = akt;
			entry.AktId = akt.Id;
			entry.Datum = now;
		}

		foreach (var kürzel in leistungsKürzel)
		{
			var entry = context.Query<ILetzteLeistungskuerzel>().FirstOrDefault(x => x.Sachbearbeiter == sachbearbeiter && x.LKurz == kürzel)
				?? context.Create<ILetzteLeistungskuerzel>();
			entry.Sachbearbeiter = sachbearbeiter;
			entry.LKurz = kürzel;
			entry.Datum = now;
		}

		context.SaveChanges();
	}
}
