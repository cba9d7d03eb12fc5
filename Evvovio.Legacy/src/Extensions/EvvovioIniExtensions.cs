using Evvovio.Legacy.Settings;

namespace Evvovio.Legacy.Extensions
{
    public static class EvvovioIniExtensions
    {
        /// <summary>
        /// The database of the tables ("TabellBank"): the part after the last '/' of the ini value.
        /// </summary>
        public static string GetTabellenDbPath(this IEvvovioIni evvovioIni) => GetDatabase(evvovioIni.ReadValue("TabellBank"));

        /// <summary>
        /// The database of the data ("DatenBank"): the part after the last '/' of the ini value.
        /// </summary>
        public static string GetDatenDbPath(this IEvvovioIni evvovioIni) => GetDatabase(evvovioIni.ReadValue("DatenBank"));

        private static string GetDatabase(string iniValue) => iniValue.Substring(iniValue.LastIndexOf('/') + 1);
    }
}
