using System;
using System.Collections.Generic;

namespace Evvovio.Security.Legacy
{
    /// <summary>
    /// Holds the evaluated read filter for case files: the all-files state, the allowed ids, an SQL
    /// expression and whether standard files are allowed.
    /// </summary>
    internal class AktenFilter
    {
        /// <summary>
        /// Status, ob die Zulässigkeit von AlleAkten bereits feststeht.
        /// </summary>
        public FilterState State { get; set; }

        /// <summary>
        /// Set von Guids, die zulässig sind.
        /// </summary>
        public ISet<Guid>? Guids { get; set; }

        /// <summary>
        /// SQL-Filterausdruck für die Datenquelle.
        /// </summary>
        public string? SqlFilter { get; set; }

        /// <summary>
        /// Gibt an, ob die StandardAkten zulässig sind oder nicht.
        /// </summary>
        public bool AreStandardAktenAllowed { get; set; }
    }
}
