namespace Evvovio.License
{
    /// <summary>
    /// Calculates the local key of a workstation.
    /// </summary>
    public interface ILocalKeyCalculator
    {
        /// <summary>
        /// Gets the local key.
        /// </summary>
        string GetLocalKey();
    }
}
