/*
 * Save exception for concurrency conflicts. Because it derives from DataSaveException, a handler
 * for save failures catches it too. Constructors that take no message fall back to a fixed default
 * text.
 */
using System;

namespace Evvovio.Data
{
    /// <summary>
    /// Represents concurrency exceptions during a save operation.
    /// </summary>
    public class DataSaveConcurrencyException : DataSaveException
    {
        #region Constants

        private const string DefaultMessage = "Cannot save the changes due to concurrency problems.";

        #endregion

        #region Constructors

        public DataSaveConcurrencyException()
            : this(DefaultMessage)
        {
        }

        public DataSaveConcurrencyException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Chains to the two-argument constructor, so the default text is kept together with the
        /// inner exception.
        /// </summary>
        public DataSaveConcurrencyException(Exception innerException)
            : this(DefaultMessage, innerException)
        {
        }

        public DataSaveConcurrencyException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        #endregion
    }
}
