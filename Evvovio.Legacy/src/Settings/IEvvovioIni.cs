namespace Evvovio.Legacy.Settings
{
    /// <summary>
    /// Reads values of the Evvovio.ini.
    /// </summary>
    public interface IEvvovioIni
    {
        /// <summary>
        /// Reads a value of the ini, drive-mapped; empty if it is not there.
        /// </summary>
        string ReadValue(string key, string section = "Benutzer Default");
    }
}
