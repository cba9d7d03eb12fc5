namespace Evvovio.Legacy.File
{
    /// <summary>
    /// Temporary files of the current clerk.
    /// </summary>
    public interface ITempFile
    {
    }
}
