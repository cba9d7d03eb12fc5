namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// The direction of a sort.
    /// </summary>
    public enum SortDirection
    {
        Ascending,
        Descending,
    }
}
