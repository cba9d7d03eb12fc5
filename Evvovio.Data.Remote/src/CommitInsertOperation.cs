namespace Evvovio.Data.Remote
{
    /// <summary>
    /// Insert operation for commit.
    /// </summary>
    public class CommitInsertOperation
    {
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public object Value { get; set; }
    }
}
