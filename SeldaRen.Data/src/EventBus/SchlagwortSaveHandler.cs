/*
 * Before a save goes through, this handler rebuilds the keyword rows of every created or logically
 * modified entity whose interface has properties marked with KeywordAttribute. The rows are made
 * by the SchlagwortFactory that SchlagwortFactoryProvider finds for the interface. For modified
 * entities the existing rows are deleted first, and new rows are then created from the words of
 * the marked properties. A null or cancelled event is ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evvovio.BusinessModel;
using Evvovio.Common;
using Evvovio.Core.Logging;
using Evvovio.Data.EventBus;
using Evvovio.Data.TypeMapping;
using Evvovio.Metadata.Attributes;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace SeldaRen.Data.EventBus;

/// <summary>
/// Before saving, renews the keyword rows (<see cref="ISchlagwort"/>) of created and modified
/// entities from the words of their properties marked with <see cref="KeywordAttribute"/>.
/// </summary>
public class SchlagwortSaveHandler : EvvovioEventBusHandler<BeforeSaveEvent>
{
	private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();
	/// <summary>
	/// Words are split on these characters, with empty pieces dropped; for example "Müller-Meier,
	/// GmbH" gives "Müller", "Meier" and "GmbH".
	/// </summary>
	private static readonly char[] Separators = { ' ', '\t', '\r', '\n', ',', ';', '-', '/', '.', '(', ')', '&', '"' };

	private readonly ITypeMapping typeMapping;
	private readonly SchlagwortFactoryProvider factoryProvider;

	public SchlagwortSaveHandler(IServiceProvider serviceProvider, SchlagwortFactoryProvider factoryProvider)
		: base(serviceProvider)
	{
		typeMapping = serviceProvider.GetRequiredService<ITypeMapping>();
		this.factoryProvider = factoryProvider;
	}

	public override void Process(BeforeSaveEvent busEvent, string? sachbearbeiter)
	{
		using var logscope = Log.LogScope(nameof(Process));

		if (busEvent is null || busEvent.Cancel)
		{
			return;
		}

		// An entity that is both created and modified is handled once, as created, so no delete
		// pass runs for it.
		var created = busEvent.CreatedObjects.ToList();
		foreach (var entity in created.Concat(busEvent.LogicalModifiedObjects.Except(created)).ToList())
		{
			var interfaceType = typeMapping.GetInterfaceType(entity.GetType());
			var keywordProperties = interfaceType.GetProperties()
				.Select(p => (property: p, attribute: p.GetCustomAttribute<KeywordAttribute>()))
				.Where(x => x.attribute != null)
				.ToList();
			// The provider is asked only when a marked property exists. The factory is also null
			// when no keyword type has a property of this interface, and in both cases the entity
			// is skipped.
			var factory = keywordProperties.Count > 0 ? factoryProvider.GetFactory(interfaceType) : null;
			if (factory is null)
			{
				continue;
			}

			if (!created.Contains(entity))
			{
				foreach (var old in factory.GetSchlagwörter(busEvent.DataContext, entity).Cast<object>().ToList())
				{
					busEvent.DataContext.Delete(old);
				}
			}

			var schlagwörter = new HashSet<(string, string)>();
			foreach (var (property, attribute) in keywordProperties)
			{
				// FieldName from the attribute overrides the property name, so two properties can
				// write to the same field.
				var feldname = attribute!.FieldName ?? property.Name;
				// A value that is null or not a string yields no words.
				foreach (var word in (property.GetValue(entity) as string ?? string.Empty).Split(Separators, StringSplitOptions.RemoveEmptyEntries))
				{
					// The check for duplicates is per field and ignores case: "Bank" and "BANK" in
					// one field give one row with the first spelling, while the same word in two
					// fields gives two rows.
					if (schlagwörter.Add((word.ToUpperInvariant(), feldname)))
					{
						factory.Create(busEvent.DataContext, entity, word, feldname);
					}
				}
			}
		}
	}
}
