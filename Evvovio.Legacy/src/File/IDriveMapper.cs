namespace Evvovio.Legacy.File
{
    /// <summary>
    /// Maps a drive or UNC prefix of a path to another one.
    /// </summary>
    public interface IDriveMapper
    {
        string MapPath(string toReplace);
    }
}
