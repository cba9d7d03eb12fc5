namespace Evvovio.BusinessModel
{
    /// <summary>
    /// Sprache, als Zahl gespeichert.
    /// </summary>
    public enum Sprache
    {
    }
}
