namespace Evvovio.License
{
    /// <summary>
    /// Checks whether the installation is new, so that a missing license store is plausible.
    /// </summary>
    public interface INewInstallationPlausibilityCheck
    {
        /// <summary>
        /// Determines whether the installation is new.
        /// </summary>
        bool IsNewInstallation();
    }
}
