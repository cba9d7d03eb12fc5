/*
 * Loads free-field templates from FFDefault.cfg and an optional FFKanzlei.cfg, both in the Config
 * folder under the registry's IniDirectory, and caches them as one list. The constructor reads
 * both files once. Every GetVorlagenFor call compares the stored UTC write times with the files'
 * current ones. When either differs, it rereads both files, then filters the cache by root name.
 */
namespace Evvovio.Common.FreieFelder;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Evvovio.BusinessModel;
using Evvovio.Common.Localization;
using Evvovio.Common.Services;
using Evvovio.Core;
using Evvovio.Core.Localization;
using Evvovio.Legacy.Settings;

public class FreieFelderVorlagenProvider : IFreieFelderVorlagenProvider
{
	private static readonly ILocalizationService Localizer = Localization.Localizer.Instance;

	private readonly string defaultConfigPath;
	private readonly string kanzleiConfigPath;
	private readonly Locale? locale;

	private List<FreieFelderVorlage> vorlagen;

	private DateTime defaultConfigLastWriteTime;
	private DateTime kanzleiConfigLastWriteTime;

	public FreieFelderVorlagenProvider(ILocaleProvider localeProvider, IEvvovioRegistry evvovioRegistry)
	{
		ArgumentGuard.ThrowIfNull(evvovioRegistry, nameof(evvovioRegistry));
		ArgumentGuard.ThrowIfNull(localeProvider, nameof(localeProvider));

		locale = localeProvider.Locale;

		string configDirectory = Path.Combine(evvovioRegistry.IniDirectory, "Config");
		defaultConfigPath = Path.Combine(configDirectory, "FFDefault.cfg");
		kanzleiConfigPath = Path.Combine(configDirectory, "FFKanzlei.cfg");

		// https://learn.microsoft.com/en-us/dotnet/api/system.text.encodingprovider?view=net-7.0
		// https://learn.microsoft.com/en-us/dotnet/api/system.text.codepagesencodingprovider?view=net-7.0
		Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

		// Because this read happens in the constructor, a missing or invalid FFDefault.cfg makes
		// construction fail through XDocument.Load.
		vorlagen = ReadVorlagen();
	}

	public IEnumerable<FreieFelderVorlage> GetVorlagenFor<T>()
	{
		string rootName;
		if (typeof(T) == typeof(IAkt))
		{
			rootName = "AktFelder";
		}
		else if (typeof(T) == typeof(IPerson))
		{
			rootName = "NamFelder";
		}
		else
		{
			// Only IAkt and IPerson have a root name; any other type throws.
			throw new NotSupportedException(Localizer.Localize("Es gibt keine FreienFelder-Vorlagen für '{0}'", typeof(T).Name));
		}

		return GetVorlagenFor(rootName);
	}

	public IEnumerable<FreieFelderVorlage> GetVorlagenFor(string rootName)
	{
		if (NeedsUpdate())
		{
			vorlagen = ReadVorlagen();
		}

		// ToList returns a copy, so callers are unaffected when a later reload replaces the cached
		// list.
		return vorlagen.Where(x => x.RootName == rootName).ToList();
	}

	private List<FreieFelderVorlage> ReadVorlagen()
	{
		XDocument defaultConfig = XDocument.Load(defaultConfigPath);
		defaultConfigLastWriteTime = File.GetLastWriteTimeUtc(defaultConfigPath);

		XDocument? kanzleiConfig = null;
		if (File.Exists(kanzleiConfigPath))
		{
			kanzleiConfig = XDocument.Load(kanzleiConfigPath);
		}
		// The time is taken even when FFKanzlei.cfg is absent. In that case .NET returns a fixed
		// placeholder time instead of throwing, so creating or deleting the file later changes the
		// value and triggers a reload.
		kanzleiConfigLastWriteTime = File.GetLastWriteTimeUtc(kanzleiConfigPath);

		return FreieFelderVorlagenReader.ReadVorlagen(defaultConfig, kanzleiConfig, locale).ToList();
	}

	private bool NeedsUpdate()
	{
		return File.GetLastWriteTimeUtc(defaultConfigPath) != defaultConfigLastWriteTime ||
		       File.GetLastWriteTimeUtc(kanzleiConfigPath) != kanzleiConfigLastWriteTime;
	}
}
