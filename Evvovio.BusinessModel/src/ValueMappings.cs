/*
 * Maps each TerminArt to its single-character code in a two-way dictionary filled once by the
 * static constructor. The nine codes are distinct, so each code also identifies exactly one
 * TerminArt.
 */
using Evvovio.Core.Collections;

namespace Evvovio.BusinessModel;

public static class ValueMappings
{
    public static TwoWayDictionary<TerminArt, string> TerminArten { get; }

    static ValueMappings()
    {
        TerminArten = new TwoWayDictionary<TerminArt, string>
        {
            { TerminArt.Termin, "T" },
            { TerminArt.Auswärtstermin, "A" },
            { TerminArt.Auswärtstermin2, "U" },
            { TerminArt.Rückruf, "R" },
            { TerminArt.Memo, "M" },
            { TerminArt.Frei1, "1" },
            { TerminArt.Frei2, "2" },
            { TerminArt.Frist, "F" },
            { TerminArt.Wiedervorlage, "W" },
        };
    }
}
