/*
 * Looks up XML elements by XPath in up to three config files in the drive mapper's config folder:
 * the current user's file, Kanzlei.cfg and Default.cfg, tried in that order for the flags set. The
 * first match is returned. Parsed documents are cached per path and reused until the file's last
 * write time moves past the cached one. A missing, unreadable or unqueryable file is logged and
 * counts as no match, so the lookup falls through.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using Evvovio.Legacy.Compression;
using Evvovio.Legacy.Extensions;
using Evvovio.Legacy.File;
using Serilog;

namespace Evvovio.Legacy.Settings
{
    internal class EvvovioConfig : IEvvovioConfig
    {
        private static readonly ILogger Log = Serilog.Log.Logger.ForContext<EvvovioConfig>();
        private readonly DriveMapper driveMapper;
        /// <summary>
        /// Keyed case-insensitively by full file path. Each entry pairs the last write time seen at
        /// load with the parsed document.
        /// </summary>
        private ConcurrentDictionary<string, Tuple<DateTime, XDocument>> cacheDict = new ConcurrentDictionary<string, Tuple<DateTime, XDocument>>(StringComparer.OrdinalIgnoreCase);

        public EvvovioConfig(DriveMapper driveMapper)
        {
            this.driveMapper = driveMapper;
        }

        public string CurrentSB { get; set; }

        public XElement GetElement(ConfigType configType, string xPath)
        {
            var configFolder = driveMapper.ConfigFolderPath;

            XElement result = null;
            if (configType.HasFlag(ConfigType.SB))
            {
                // The file name is CurrentSB plus .cfg; with CurrentSB unset this is just ".cfg".
                var sbConfigFile = Path.Combine(configFolder, CurrentSB + ".cfg");
                result = GetElement(sbConfigFile, xPath);
            }

            // A level is consulted only if its flag is set and no earlier level matched. For
            // example, with SB and Default set and no match in the user's file, Default.cfg's
            // element is returned.
            if (result == null && configType.HasFlag(ConfigType.Kanzlei))
            {
                var kanzleiConfiqFile = Path.Combine(configFolder, "Kanzlei.cfg");
                result = GetElement(kanzleiConfiqFile, xPath);
            }

            if (result == null && configType.HasFlag(ConfigType.Default))
            {
                var defaultConfiqFile = Path.Combine(configFolder, "Default.cfg");
                result = GetElement(defaultConfiqFile, xPath);
            }

            return result;
        }

        public T GetAttributeValue<T>(ConfigType configType, string xPath, string attributeName)
        {
            var element = GetElement(configType, xPath);
            if (element == null)
            {
                // With no element at any level this returns default(T), such as null or 0, without
                // reading the attribute.
                return default;
            }

            return element.GetAttributeValue<T>(attributeName);
        }
        public Task PreloadAsync()
        {
            // worker thread, should make loading faster
#pragma warning disable CA1422
            return Task.Run(() =>
#pragma warning restore CA1422
            {
                // Each call loads one file into the cache. Errors are caught in the per-file
                // lookup, so the task completes even when files are missing.
                GetElement(ConfigType.SB, "Konfiguration");
                GetElement(ConfigType.Kanzlei, "Konfiguration");
                GetElement(ConfigType.Default, "Konfiguration");
            });
        }

        private XElement GetElement(string configFile, string xPath)
        {
            // A missing file is logged and yields null, letting the caller try the next level.
            if (!System.IO.File.Exists(configFile))
            {
                Log.Error("Die Config-Datei \"{ConfigFile}\" wurde nicht gefunden.", configFile);
                return null;
            }

            try
            {
                var lastWriteTimeUtc = System.IO.File.GetLastWriteTimeUtc(configFile);
                XDocument doc;
                // The cached document is reused while its stored time is at least the file's
                // current last write time; a newer file is parsed again.
                if (cacheDict.TryGetValue(configFile, out var tuple) && tuple.Item1 >= lastWriteTimeUtc)
                {
                    doc = tuple.Item2;
                }
                else
                {
                    doc = CElementAdapter.Load(configFile);
                    tuple = new Tuple<DateTime, XDocument>(lastWriteTimeUtc, doc);
                    // The update delegate replaces any entry another thread stored meanwhile, so
                    // the last loader wins.
                    cacheDict.AddOrUpdate(configFile, tuple, (s, el) => { return tuple; });
                }

                // Returns the first element matching xPath, or null when none does; an invalid
                // expression ends in the catch-all below.
                return doc.XPathSelectElement(xPath);
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Error(e, "Auf die Config-Datei \"{ConfigFile}\" kann wegen fehlender Berechtigungen nicht zugegriffen werden.", configFile);
            }
            catch (IOException e)
            {
                Log.Error(e, "Die Config-Datei \"{ConfigFile}\" kann nicht lesend geöffnet werden.", configFile);
            }
            catch (Exception e)
            {
                Log.Error(e, "Die Config-Datei \"{ConfigFile}\" kann nicht gelesen werden.", configFile);
            }

            return null;
        }
    }
}
