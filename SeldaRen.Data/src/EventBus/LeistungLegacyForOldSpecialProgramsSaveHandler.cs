/*
 * Before a save goes through, copies the indexed entries of each created or logically modified
 * ILeistungErweiterungSonderprogramme's Sachbearbeiter and Barauslagen collections into fixed flat
 * properties numbered 1 to 3. Process runs once per BeforeSaveEvent and does nothing when the
 * event is null or cancelled. MapDatenTypes goes with it: it binds each of those flat properties
 * to its own column name, so every value Process writes has a named column. Adding or removing a
 * slot means changing both methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Evvovio.BusinessModel;
using Evvovio.CodeGeneration;
using Evvovio.Common;
using Evvovio.Data;
using Evvovio.Data.EventBus;
using Microsoft.Extensions.DependencyInjection;

namespace SeldaRen.Data.EventBus;

public class LeistungLegacyForOldSpecialProgramsSaveHandler : EvvovioEventBusHandler<BeforeSaveEvent>
{

	/// <summary>
	/// Resolved once in the constructor; Process opens a new context scope from it on every call.
	/// </summary>
	private readonly IDataContextFactory<IEvvovioContext> contextFactory;

	public LeistungLegacyForOldSpecialProgramsSaveHandler(IServiceProvider serviceProvider)
		: base(serviceProvider)
	{
		// GetRequiredService throws when no IDataContextFactory<IEvvovioContext> is registered, so
		// a missing registration fails when the handler is built rather than during a save.
		contextFactory = serviceProvider.GetRequiredService<IDataContextFactory<IEvvovioContext>>();
	}

	public override void Process(BeforeSaveEvent busEvent, string sachbearbeiter)
	{
		// A null or already cancelled event leaves every object untouched.
		if (busEvent is null
		    || busEvent.Cancel)
		{
			return;
		}

		// The scope is disposed when Process returns, after all objects have been flattened.
		using var dataContextScope = contextFactory.CreateContext();

		// Created objects come first, then logically modified ones; ToList materialises a list so
		// AddRange can append to it. An object found in both sequences is processed twice, which
		// gives the same values because each copy reads only from that object's own collections.
		var leistungen = busEvent.CreatedObjects.OfType<ILeistungErweiterungSonderprogramme>().ToList();

		leistungen.AddRange(busEvent.LogicalModifiedObjects.OfType<ILeistungErweiterungSonderprogramme>());

		foreach (var leistung in leistungen)
		{
			// Takes the entry whose Index is 1; if several share that index, the first in
			// enumeration order wins. When the collection is null or has no such entry, all five
			// slot-1 fields become null, overwriting whatever they held. Entries with an Index
			// outside 1 to 3 are never copied. Example: entries with Index 2 and 5 leave slot 1
			// all null, fill slot 2 from the Index-2 entry and leave slot 3 all null.
			var sachbearbeiterUndHonoar = leistung.Sachbearbeiter?.FirstOrDefault(l => l.Index == 1);
			leistung.Sachbearbeiter1 = sachbearbeiterUndHonoar?.Sachbearbeiter;
			leistung.Sachbearbeiter1FürSachbearbeiter = sachbearbeiterUndHonoar?.FürSachbearbeiter;
			leistung.Sachbearbeiter1ZeitVerrechenbar = sachbearbeiterUndHonoar?.ZeitVerrechenbar;
			leistung.Sachbearbeiter1ZeitNichtVerrechenbar =
				sachbearbeiterUndHonoar?.ZeitNichtVerrechenbar;
			leistung.Sachbearbeiter1Honorar = sachbearbeiterUndHonoar?.Honorar;

			// Slot 2 repeats the same lookup with Index 2, reusing the variable.
			sachbearbeiterUndHonoar = leistung.Sachbearbeiter?.FirstOrDefault(l => l.Index == 2);
			leistung.Sachbearbeiter2 = sachbearbeiterUndHonoar?.Sachbearbeiter;
			leistung.Sachbearbeiter2FürSachbearbeiter = sachbearbeiterUndHonoar?.FürSachbearbeiter;
			leistung.Sachbearbeiter2ZeitVerrechenbar = sachbearbeiterUndHonoar?.ZeitVerrechenbar;
			leistung.Sachbearbeiter2ZeitNichtVerrechenbar =
				sachbearbeiterUndHonoar?.ZeitNichtVerrechenbar;
			leistung.Sachbearbeiter2Honorar = sachbearbeiterUndHonoar?.Honorar;

			// Slot 3 uses Index 3; a fourth entry would need new properties, copy lines and column
			// mappings.
			sachbearbeiterUndHonoar = leistung.Sachbearbeiter?.FirstOrDefault(l => l.Index == 3);
			leistung.Sachbearbeiter3 = sachbearbeiterUndHonoar?.Sachbearbeiter;
			leistung.Sachbearbeiter3FürSachbearbeiter = sachbearbeiterUndHonoar?.FürSachbearbeiter;
			leistung.Sachbearbeiter3ZeitVerrechenbar = sachbearbeiterUndHonoar?.ZeitVerrechenbar;
			leistung.Sachbearbeiter3ZeitNichtVerrechenbar =
				sachbearbeiterUndHonoar?.ZeitNichtVerrechenbar;
			leistung.Sachbearbeiter3Honorar = sachbearbeiterUndHonoar?.Honorar;


			// Barauslagen follow the same pattern with six fields per slot, so an expense removed
			// from the collection leaves its slot's fields null after the next save.
			var barauslage = leistung.Barauslagen?.FirstOrDefault(b => b.Index == 1);
			leistung.Barauslage1Art = barauslage?.Art;
			leistung.Barauslage1UStSatz = barauslage?.UStSatz;
			leistung.Barauslage1Ansprechbar = barauslage?.Ansprechbar;
			leistung.Barauslage1Betrag = barauslage?.Betrag;
			leistung.Barauslage1Lokalwährungsbetrag = barauslage?.Lokalwährungsbetrag;
			leistung.Barauslage1Lokalwährungszeichen = barauslage?.Lokalwährungszeichen;

			barauslage = leistung.Barauslagen?.FirstOrDefault(b => b.Index == 2);
			leistung.Barauslage2Art = barauslage?.Art;
			leistung.Barauslage2UStSatz = barauslage?.UStSatz;
			leistung.Barauslage2Ansprechbar = barauslage?.Ansprechbar;
			leistung.Barauslage2Betrag = barauslage?.Betrag;
			leistung.Barauslage2Lokalwährungsbetrag = barauslage?.Lokalwährungsbetrag;
			leistung.Barauslage2Lokalwährungszeichen = barauslage?.Lokalwährungszeichen;

			barauslage = leistung.Barauslagen?.FirstOrDefault(b => b.Index == 3);
			leistung.Barauslage3Art = barauslage?.Art;
			leistung.Barauslage3UStSatz = barauslage?.UStSatz;
			leistung.Barauslage3Ansprechbar = barauslage?.Ansprechbar;
			leistung.Barauslage3Betrag = barauslage?.Betrag;
			leistung.Barauslage3Lokalwährungsbetrag = barauslage?.Lokalwährungsbetrag;
			leistung.Barauslage3Lokalwährungszeichen = barauslage?.Lokalwährungszeichen;

		}
	}


	/// <summary>
	/// Registers, for ILeistungErweiterungSonderprogramme, the column each flat property is bound
	/// to through ToColumn. Sachbearbeiter slot 1 uses unnumbered names (SB, SBZeit, SBZeitNV,
	/// SBFür, SBHonorar), while slots 2 and 3 put the digit right after SB, as in SB2Zeit.
	/// Barauslagen use BA1, BA2 and BA3 for all three slots.
	/// </summary>
	internal static void MapDatenTypes(ModelDescriptionBuilder modelDescriptionBuilder)
	{
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>()
			.Property(_ => _.Sachbearbeiter1).ToColumn("SB");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>()
			.Property(_ => _.Sachbearbeiter1ZeitVerrechenbar).ToColumn("SBZeit");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>().Property(_
			=> _.Sachbearbeiter1ZeitNichtVerrechenbar).ToColumn("SBZeitNV");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>()
			.Property(_ => _.Sachbearbeiter1FürSachbearbeiter).ToColumn("SBFür");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>().Property(_
			=> _.Sachbearbeiter1Honorar).ToColumn("SBHonorar");

		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>()
			.Property(_ => _.Sachbearbeiter2).ToColumn("SB2");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>().Property(_
			=> _.Sachbearbeiter2ZeitVerrechenbar).ToColumn("SB2Zeit");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>()
			.Property(_ => _.Sachbearbeiter2ZeitNichtVerrechenbar)
			.ToColumn("SB2ZeitNV");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>()
			.Property(_ => _.Sachbearbeiter2FürSachbearbeiter)
			.ToColumn("SB2Für");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>().Property(_
			=> _.Sachbearbeiter2Honorar).ToColumn("SB2Honorar");

		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>()
			.Property(_ => _.Sachbearbeiter3).ToColumn("SB3");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>().Property(_
			=> _.Sachbearbeiter3ZeitVerrechenbar).ToColumn("SB3Zeit");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>()
			.Property(_ => _.Sachbearbeiter3ZeitNichtVerrechenbar)
			.ToColumn("SB3ZeitNV");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>()
			.Property(_ => _.Sachbearbeiter3FürSachbearbeiter)
			.ToColumn("SB3Für");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>().Property(_
			=> _.Sachbearbeiter3Honorar).ToColumn("SB3Honorar");

		// Lokalwährungszeichen maps to the short BA1LW and Lokalwährungsbetrag to BA1LWBetrag; BA2
		// and BA3 repeat this naming.
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>().Property(_
			=> _.Barauslage1Art).ToColumn("BA1Art");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>().Property(_
			=> _.Barauslage1UStSatz).ToColumn("BA1Ust");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>().Property(_
			=> _.Barauslage1Ansprechbar).ToColumn("BA1Ansprechbar");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>().Property(_
			=> _.Barauslage1Betrag).ToColumn("BA1Betrag");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>().Property(_
			=> _.Barauslage1Lokalwährungszeichen).ToColumn("BA1LW");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>().Property(_
			=> _.Barauslage1Lokalwährungsbetrag).ToColumn("BA1LWBetrag");

		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>().Property(_
			=> _.Barauslage2Art).ToColumn("BA2Art");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>().Property(_
			=> _.Barauslage2UStSatz).ToColumn("BA2Ust");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>().Property(_
			=> _.Barauslage2Ansprechbar).ToColumn("BA2Ansprechbar");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>().Property(_
			=> _.Barauslage2Betrag).ToColumn("BA2Betrag");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>().Property(_
			=> _.Barauslage2Lokalwährungszeichen).ToColumn("BA2LW");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>().Property(_
			=> _.Barauslage2Lokalwährungsbetrag).ToColumn("BA2LWBetrag");

		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>().Property(_
			=> _.Barauslage3Art).ToColumn("BA3Art");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>().Property(_
			=> _.Barauslage3UStSatz).ToColumn("BA3Ust");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>().Property(_
			=> _.Barauslage3Ansprechbar).ToColumn("BA3Ansprechbar");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>().Property(_
			=> _.Barauslage3Betrag).ToColumn("BA3Betrag");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>().Property(_
			=> _.Barauslage3Lokalwährungszeichen).ToColumn("BA3LW");
		modelDescriptionBuilder.Type<ILeistungErweiterungSonderprogramme>().Property(_
			=> _.Barauslage3Lokalwährungsbetrag).ToColumn("BA3LWBetrag");
	}
}
