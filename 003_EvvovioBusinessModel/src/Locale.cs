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
    }
}
