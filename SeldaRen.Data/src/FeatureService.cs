/*
 * Supplies the feature list read from an XML file whose path comes from the registry. The list is
 * cached and read again only when the file's last write time changes. The constructor loads
 * eagerly, so a missing path throws at construction. features and lastModified are read and
 * written under lockObject inside GetFeatures.
 */
using Evvovio.Common.Features;
using Evvovio.Core;
using Evvovio.Core.Localization;
using Evvovio.Core.Logging;
using Evvovio.Legacy.Settings;
using SeldaRen.Data.Localization;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SeldaRen.Data;

public class FeatureService : IFeatureService
{
  private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();
  private static readonly ILocalizationService Localizer = Localization.Localizer.Instance;
  private readonly IEvvovioRegistry evvovioRegistry;
  private IEnumerable<AdvFeature> features;
  private DateTime lastModified;

  private readonly object lockObject = new();

  public FeatureService(IEvvovioRegistry evvovioRegistry)
  {
    this.evvovioRegistry = evvovioRegistry;
    features = GetFeatures();
  }

  public DateTime GetModDate()
  {
    var featureFileFQPN = GetFeaturesPath();
    if (!File.Exists(featureFileFQPN))
    {
      // default(DateTime) stands for "no file". The cache then holds an empty list and
      // lastModified is also default, so later calls keep that empty list until the file appears.
      return default;
    }
    return File.GetLastWriteTimeUtc(featureFileFQPN);
  }

  public IEnumerable<AdvFeature> GetFeatures()
  {
    lock (lockObject)
    {
      var currentModDate = GetModDate();
      // Any difference triggers a reload, including a write time that moved backwards.
      if (features == null || lastModified != currentModDate)
      {
        features = ReadFeaturesFromFile(GetFeaturesPath());
        Log.Debug($"GetFeatures: {features.Count()} features loaded.");
        lastModified = currentModDate;
      }
      return features;
    }
  }

  private static IEnumerable<AdvFeature> ReadFeaturesFromFile(string featureFileFQPN)
  {
    if(!File.Exists(featureFileFQPN))
    {
      return new List<AdvFeature>();
    }

    try
    {
      var doc = XDocument.Load(featureFileFQPN);
      // Kürzel and Datum are read without null checks, while FeatureEx may be absent. Datum is
      // parsed with German culture, e.g. "31.12.2020"; text that does not parse yields null.
      var features = doc.XPathSelectElements("//Features/Feature").Select(x => new AdvFeature
      {
        Kürzel = x.Attribute("Kürzel").Value,
        Erweiterung = x.Attribute("FeatureEx")?.Value,
        Datum = DateTime.TryParse(x.Attribute("Datum").Value, CultureInfo.CreateSpecificCulture("de-DE"), DateTimeStyles.None,
        out var datum) ? datum : null
      });
      // ToList runs the query once here, so the cache holds a fixed list instead of re-querying
      // the document on every enumeration.
      return features.ToList();
    }
    catch (XmlException e)
    {
      throw new InvalidDataException(Localizer.Localize("Features.xml ist in einem ungültigen Zustand und kann nicht ausgelesen werden."), e);
    }
  }
  private string GetFeaturesPath()
  {
    var path = evvovioRegistry.FeaturesPath;
    if(string.IsNullOrEmpty(path))
    {
      throw new InvalidOperationException(Localizer.Localize("Kein Pfad für die Features.xml gefunden"));
    }
    return path;
  }
}
