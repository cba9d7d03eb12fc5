namespace Evvovio.Security.Legacy
{
    /// <summary>
    /// Evaluates the legacy read rights (ACRID <see cref="DefaultAcr.AlleAkten"/>) of a user on case files.
    /// </summary>
    internal interface IReadRightsEvaluator
    {
        /// <summary>
        /// Gets how the read right on all case files is set for the user.
        /// </summary>
        AlleAktenStatus GetAlleAktenStatus(string benutzerKürzel);

        /// <summary>
        /// Determines whether a read right of the user (or, with <paramref name="checkGruppen"/>, of
        /// the user's groups) is denied.
        /// </summary>
        bool IsAnyDenied(string benutzerKürzel, bool checkGruppen);

        /// <summary>
        /// Determines whether the user may read the standard case files.
        /// </summary>
        bool IsStandardAktenGruppeAllowed(string benutzerKürzel, AlleAktenStatus status);
    }
}
