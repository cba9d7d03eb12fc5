namespace Evvovio.Data.Remote
{
    using System.Linq.Expressions;

    /// <summary>
    /// A commit update operation for deletion.
    /// </summary>
    public class CommitDeleteOperation
    {
        /// <summary>
        /// Gets or sets the object id.
        /// </summary>
        /// <value>
        /// The object id.
        /// </value>
        public object ObjectId { get; set; }

        /// <summary>
        /// Gets or sets the full type name (incl. all generic parameter types).
        /// </summary>
        /// <value>
        /// The type name.
        /// </value>
        public string TypeName { get; set; }

        /// <summary>
        /// Gets or sets the expression.
        /// </summary>
        /// <value>
        /// The expression.
        /// </value>
        public Expression Expression { get; set; }
    }
}
