namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// What a comparer is used for.
    /// </summary>
    public enum ComparerUsage
    {
        Sort,
    }
}
