namespace Evvovio.Data.Remote
{
    using System.Collections.Generic;
    using Evvovio.Validation;

    /// <summary>
    /// The result from a commit to the server.
    /// </summary>
    public class CommitResult
    {
        /// <summary>
        /// Gets or sets the general error.
        /// </summary>
        /// <value>
        /// The general error.
        /// </value>
        public string GeneralError { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="CommitResult" /> has concurrency error.
        /// </summary>
        /// <value>
        ///   <c>true</c> if is concurrency error; otherwise, <c>false</c>.
        /// </value>
        public bool IsConcurrencyError { get; set; }

        /// <summary>
        /// Gets the validation errors.
        /// </summary>
        /// <value>
        /// The validation errors.
        /// </value>
        public IList<ValidationMessage> ValidationErrors { get; } = new List<ValidationMessage>();

        /// <summary>
        /// Gets the inserted ids.
        /// </summary>
        /// <value>
        /// The inserted ids.
        /// </value>
        public IList<object> InsertedObjects { get; } = new List<object>();

        /// <summary>
        /// Gets the updated objects.
        /// </summary>
        /// <value>
        /// The updated objects.
        /// </value>
        public IList<object> UpdatedObjects { get; } = new List<object>();
    }
}
