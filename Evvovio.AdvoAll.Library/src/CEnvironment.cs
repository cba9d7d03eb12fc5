/*
 * Holds process-wide state: this machine's and this user's names with '$' removed, a list of
 * messages, and the cached list of data sets. Bestände reads the registry values Ini, Ini2 … Ini20
 * under the current user's key on first use, builds a CBestand for each readable entry, and keeps
 * the list until ClearCache. Problems with an entry become Messages rather than exceptions.
 */
using Microsoft.Win32;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.IO;

namespace Evvovio.AdvoAll.Library
{
    [StandardModule]
    public sealed class CEnvironment
    {
        private static List<CBestand> _Bestände;
        /// <summary>
        /// True only while the list is being built. Logging inside that build asks for Bestände
        /// again and then gets an empty list instead of recursing.
        /// </summary>
        private static bool ThisMethodIsCurrentlyRunning;
        /// <summary>
        /// '$' separates the parts of status, action and log file names, so it is removed from
        /// these two names.
        /// </summary>
        private static string _UserName = Environment.UserName.Replace("$", "", StringComparison.OrdinalIgnoreCase);
        private static string _MachineName = Environment.MachineName.Replace("$", "", StringComparison.OrdinalIgnoreCase);

        private static IList<string> _Messages = new List<string>();

        public static string UserName
        {
            get
            {
                return _UserName;
            }
        }

        public static string MachineName
        {
            get
            {
                return _MachineName;
            }
        }

        public static IList<string> Messages
        {
            get
            {
                return _Messages;
            }
        }

        /// <summary>
        /// Trace: the LogInfo call during loading names no data set, so AppendToLogFile reads
        /// Bestände, gets the empty list from the guard, and writes to the fallback log. The list
        /// is cached even when it is empty, for example when the registry key is missing, so that
        /// error is logged only once until ClearCache.
        /// </summary>
        public static IEnumerable<CBestand> Bestände
        {
            get
            {
                if (!ThisMethodIsCurrentlyRunning)
                {
                    if (_Bestände is null)
                    {
                        ThisMethodIsCurrentlyRunning = true;
                        Messages.Clear();
                        _Bestände = new List<CBestand>();
                        RegistryKey myRegistry = Registry.CurrentUser.OpenSubKey(@"Software\Evvovio Gmbh\Evvovio");
                        if (myRegistry is object)
                        {

                            // Read all Ini-Entries HKEY_CURRENT_USER\Software\Evvovio GmbH\Evvovio\Ini
                            CLog.LogInfo($@"Bestände werden aus ""{myRegistry}"" gelesen.");
                            int i = 1;
                            do
                            {
                                // Value names run Ini, Ini2 … Ini20 with labels IniTxt, Ini2Txt
                                // and so on. Missing or empty numbers are skipped, so gaps are
                                // allowed.
                                string KeyIni = "Ini" + (i == 1 ? "" : Conversions.ToString(i));
                                string KeyTxt = KeyIni + "Txt";
                                string Ini = myRegistry.GetValue(KeyIni) as string;
                                string Txt = myRegistry.GetValue(KeyTxt) as string;
                                if (!string.IsNullOrEmpty(Ini))
                                {
                                    // An entry counts only if its ini file exists and a config
                                    // folder sits beside it.
                                    if (!File.Exists(Ini) || !System.IO.Directory.Exists(Path.Combine(Path.GetDirectoryName(Ini), "config")))
                                    {
                                        Messages.Add($@"Der Zugriff auf [#{Path.Combine(Path.GetDirectoryName(Ini), "config")}#] ist nicht möglich. Prüfen Sie den Zugriff auf Ihr EVVOVIO Verzeichnis.");
                                    }
                                    else
                                    {
                                        // The VB comparison treats a missing label (null) as
                                        // empty, so Ini3 without Ini3Txt gets the name Bestand3.
                                        if (Operators.CompareString(Txt, "", false) == 0)
                                        {
                                            Txt = "Bestand" + Conversions.ToString(i);
                                        }

                                        CLog.LogDebug($@"Eintrag {KeyIni} ist Bestand ""{Txt}"" mit Pfad ""{Ini}""");
                                        // Passes the ini file's folder, which the CBestand
                                        // constructor then uses as the data directory.
                                        _Bestände.Add(new CBestand(Path.GetDirectoryName(Ini), Txt));
                                        
                                    }

                                }

                                i++;
                            }
                            while (i <= 20);
                            ThisMethodIsCurrentlyRunning = false;
                        }
                        else
                        {
                            CLog.LogError($"Es wurde kein Evvovio-Bestand gefunden");
                            ThisMethodIsCurrentlyRunning = false;
                        }
                    }

                    return _Bestände;
                }
                else
                {
                    return new List<CBestand>();
                }
            }
        }

        /// <summary>
        /// The next read of Bestände rebuilds the list and clears Messages.
        /// </summary>
        public static void ClearCache()
        {
            _Bestände = null;
        }
    }
}
