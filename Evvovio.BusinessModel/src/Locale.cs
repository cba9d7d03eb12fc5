using Evvovio.Metadata.Attributes;

namespace Evvovio.BusinessModel
{
    /// <summary>
    /// The values have gaps, so keep existing numbers stable.
    /// </summary>
    public enum Locale
    {
        Österreich = 0,
        Kroatien = 2,
        Liechtenstein = 50,

        /// <summary>
        /// Mismatch is -1 and sits outside the country values.
        /// </summary>
        Mismatch = -1,

        /// <summary>
        /// Deutschland, the country LocaleProvider names beside Österreich; 1 is the value in the
        /// gap between Österreich and Kroatien (not confirmed by the legacy data).
        /// </summary>
        DE = 1,

        /// <summary>
        /// Österreich under the name LocaleProvider uses.
        /// </summary>
        AT = Österreich,

        /// <summary>
        /// Mismatch under the name LocaleProvider uses.
        /// </summary>
        Undefined = Mismatch,
    }
}
