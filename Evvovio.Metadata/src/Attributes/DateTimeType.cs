namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// The part of a date and time value that is used.
    /// </summary>
    public enum DateTimeType
    {
        Unspecified,
        Date,
        Time,
        DateTime,
        UseApplicationType,
    }
}
