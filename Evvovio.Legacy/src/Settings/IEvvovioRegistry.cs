namespace Evvovio.Legacy.Settings
{
    /// <summary>
    /// The Evvovio settings of the current user in the registry.
    /// </summary>
    public interface IEvvovioRegistry
    {
        string IniPath { get; }

        string IniDirectory { get; }

        string Sachbearbeiter { get; }

        string TerminalNummer { get; set; }

        string FeaturesPath { get; }
    }
}
