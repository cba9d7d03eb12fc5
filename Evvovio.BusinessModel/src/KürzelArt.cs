/*
 * Collects twelve string constants, one per named kind of Kürzel.
 */
namespace Evvovio.BusinessModel
{
    /// <summary>
    /// Being const, these values are copied into calling assemblies at compile time, so changing
    /// one requires rebuilding those assemblies.
    /// </summary>
    public static class KürzelArt
    {
        public const string Anrede = "Anred";
        public const string Periode = "PERIO";
        public const string Sprache = "LangA";
        public const string TerminStatus = "TerSt";
        public const string TerminArt = "TeArt";
        public const string DokumentenStatus = "DOKST";
        public const string SachbearbeiterTyp = "SBTyp";
        public const string AktStatus = "Erled";
        public const string Rechtsform = "Recht";
        public const string VorerfassteBarauslagenFilter = "VoFlt";
        public const string AktBeteiligteFunktion = "BetAK";
        public const string ZuschlagAHK = "ZuAHK";

    }
}
