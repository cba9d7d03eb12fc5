namespace Evvovio.Security.Legacy
{
    /// <summary>
    /// Legacy groups (GruppenNr) the security filter names.
    /// </summary>
    internal enum DefaultOrganizationalUnit
    {
        /// <summary>
        /// The group whose rights apply to every user (<see cref="EvvovioRightsProvider.GruppeJederId"/>).
        /// </summary>
        Everyone = EvvovioRightsProvider.GruppeJederId
    }
}
