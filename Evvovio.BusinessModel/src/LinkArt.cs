/*
 * Declares byte-backed link kinds with labels and short labels.
 */
using Evvovio.Metadata.Attributes;

namespace Evvovio.BusinessModel
{
    [TypeMetadata("Priorität")]
    public enum LinkArt : byte
    {
        /// <summary>
        /// The values are sparse (0, 1, 6, 11), so they are not consecutive.
        /// </summary>
        [MemberMetadata("Keine", ShortLabel = "")]
        Keine = 0,

        [MemberMetadata("Leistung", ShortLabel = "LEIST")]
        Leistung = 1,

        [MemberMetadata("Honorarnote", ShortLabel = "HON")]
        Honorar = 6,

        [MemberMetadata("Offener Posten", ShortLabel = "OP")]
        OffenerPosten = 11,
    }
}
