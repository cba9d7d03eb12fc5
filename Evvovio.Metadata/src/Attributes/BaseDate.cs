namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// The date a time value is based on.
    /// </summary>
    public enum BaseDate
    {
        Fixed,
    }
}
