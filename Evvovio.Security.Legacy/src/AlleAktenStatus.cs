namespace Evvovio.Security.Legacy
{
    /// <summary>
    /// How the read right on all case files is set for a user.
    /// </summary>
    internal enum AlleAktenStatus
    {
        /// <summary>
        /// Nicht gesetzt.
        /// </summary>
        NichtGesetzt,

        /// <summary>
        /// Für den Benutzer erlaubt.
        /// </summary>
        ErlaubtBenutzer,

        /// <summary>
        /// Für den Benutzer verweigert.
        /// </summary>
        VerweigertBenutzer,

        /// <summary>
        /// Für eine Gruppe des Benutzers erlaubt.
        /// </summary>
        ErlaubtGruppe,

        /// <summary>
        /// Für eine Gruppe des Benutzers verweigert.
        /// </summary>
        VerweigertGruppe
    }
}
