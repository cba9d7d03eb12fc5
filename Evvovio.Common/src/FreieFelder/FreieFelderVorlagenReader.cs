namespace Evvovio.Common.FreieFelder;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvovio.BusinessModel;

/// <summary>
/// Reads the templates from FFDefault.cfg and FFKanzlei.cfg. Each template is a Vorlage element inside
/// an element named after its root (AktFelder, NamFelder); it holds Feld elements and nested Gruppe elements:
/// <code>
/// &lt;FreieFelder&gt;
///   &lt;AktFelder&gt;
///     &lt;Vorlage Name="Verkehrsunfall" Locale="0" Bereich="..." Causen="..." IsVisible="1" Reihung="1" Beschreibung="..."&gt;
///       &lt;Feld Name="Gegner" RelPfad="Gegner" Format="LON" /&gt;
///       &lt;Gruppe Name="Fahrzeug" RelPfad="Fahrzeug"&gt;&lt;Feld Name="Kennzeichen" RelPfad="Fahrzeug.Kennzeichen" /&gt;&lt;/Gruppe&gt;
///     &lt;/Vorlage&gt;
///   &lt;/AktFelder&gt;
/// &lt;/FreieFelder&gt;
/// </code>
/// </summary>
public static class FreieFelderVorlagenReader
{
	/// <summary>
	/// A Kanzlei template replaces the default template of the same root and name. With a locale, templates
	/// of another Locale are left out; a template without a Locale attribute is used for every locale.
	/// </summary>
	public static IEnumerable<FreieFelderVorlage> ReadVorlagen(XDocument defaultConfig, XDocument? kanzleiConfig, Locale? locale)
	{
		var kanzleiVorlagen = kanzleiConfig is null ? new List<FreieFelderVorlage>() : ReadVorlagen(kanzleiConfig, locale).ToList();
		var defaultVorlagen = ReadVorlagen(defaultConfig, locale)
			.Where(x => !kanzleiVorlagen.Any(k => k.RootName == x.RootName && k.Name == x.Name));

		return defaultVorlagen.Concat(kanzleiVorlagen);
	}

	private static IEnumerable<FreieFelderVorlage> ReadVorlagen(XDocument config, Locale? locale)
	{
		foreach (var element in config.Descendants("Vorlage"))
		{
			int? vorlageLocale = (int?)element.Attribute("Locale");
			if (locale is not null && vorlageLocale is not null && vorlageLocale != (int)locale.Value)
			{
				continue;
			}

			var vorlage = new FreieFelderVorlage
			{
				RootName = element.Parent!.Name.LocalName,
				Locale = vorlageLocale ?? 0,
				Causen = (string?)element.Attribute("Causen"),
				Bereich = (string?)element.Attribute("Bereich"),
				IsVisible = ReadBool(element.Attribute("IsVisible")),
			};
			ReadGruppe(element, vorlage);

			yield return vorlage;
		}
	}

	private static void ReadGruppe(XElement element, FreieFelderGruppeVorlage gruppe)
	{
		ReadBase(element, gruppe);

		foreach (var feldElement in element.Elements("Feld"))
		{
			var feld = new FreiesFeldVorlage { Format = (string?)feldElement.Attribute("Format") };
			ReadBase(feldElement, feld);
			gruppe.FreieFelder.Add(feld);
		}

		foreach (var gruppeElement in element.Elements("Gruppe"))
		{
			var untergruppe = new FreieFelderGruppeVorlage();
			ReadGruppe(gruppeElement, untergruppe);
			gruppe.Gruppen.Add(untergruppe);
		}
	}

	private static void ReadBase(XElement element, FreieFelderVorlagenBase vorlage)
	{
		vorlage.Name = (string?)element.Attribute("Name") ?? string.Empty;
		vorlage.RelPfad = (string?)element.Attribute("RelPfad");
		vorlage.Reihung = (int?)element.Attribute("Reihung");
		vorlage.Beschreibung = (string?)element.Attribute("Beschreibung");
	}

	/// <summary>
	/// "1" or "true" is true; a missing attribute means visible.
	/// </summary>
	private static bool ReadBool(XAttribute? attribute)
	{
		return attribute is null || attribute.Value == "1" || attribute.Value.Equals("true", StringComparison.OrdinalIgnoreCase);
	}
}
