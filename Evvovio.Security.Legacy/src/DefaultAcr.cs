namespace Evvovio.Security.Legacy
{
    /// <summary>
    /// Legacy right ids (ACRID) the security filter names.
    /// </summary>
    internal enum DefaultAcr
    {
        /// <summary>
        /// The read right on case files (the entries with Recht 7500).
        /// </summary>
        AlleAkten = 7500
    }
}
