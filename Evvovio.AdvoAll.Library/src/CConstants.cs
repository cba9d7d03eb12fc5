/*
 * Holds read-only static strings that other code looks up by field: three names, three display
 * names and two descriptions, with one set per prefix. The private constructor prevents instances.
 */
namespace Evvovio.AdvoAll.Library
{
    public sealed class CConstants
    {
        public static readonly string AdvoAllServiceDisplayName = "AdvoAll-Dienst";
        public static readonly string AdvoAllServiceDescription = "Verwaltet AdvoAll-Anwendungen.";
        public static readonly string AdvoAllServiceName = "AdvoAllService";
        /// <summary>
        /// The AdvoAll0 fields carry the values that belong to the name AdvoAllUpdateService.
        /// AdvoServ has no description field.
        /// </summary>
        public static readonly string AdvoAll0ServiceDisplayName = "AdvoAll-Updatedienst";
        public static readonly string AdvoAll0ServiceDescription = "Aktualisiert die AdvoAll-Komponenten";

        public static readonly string AdvoAll0ServiceName = "AdvoAllUpdateService";
        public static readonly string AdvoServDisplayName = "EVVOVIO3 Inst";
        public static readonly string AdvoServServiceName = "AdvoServ";

        private CConstants() { }
    }
}
