namespace Evvovio.Security.Legacy
{
    /// <summary>
    /// The kind of an <see cref="AktenFilter"/>.
    /// </summary>
    internal enum FilterState
    {
        /// <summary>
        /// All case files may be read; no filter.
        /// </summary>
        AllAllowed,

        /// <summary>
        /// No case file may be read.
        /// </summary>
        AllDenied,

        /// <summary>
        /// The case files are filtered by <see cref="AktenFilter.SqlFilter"/>.
        /// </summary>
        SqlFilter,

        /// <summary>
        /// Only the case files with the ACL ids in <see cref="AktenFilter.Guids"/> may be read.
        /// </summary>
        AllowedGuids,

        /// <summary>
        /// All case files but those with the ACL ids in <see cref="AktenFilter.Guids"/> may be read.
        /// </summary>
        DeniedGuids
    }
}
