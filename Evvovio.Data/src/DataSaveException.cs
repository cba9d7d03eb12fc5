/*
 * Base exception for failed saves, derived from DataException. The parameterless and
 * inner-exception constructors supply a fixed default message; the others pass the caller's
 * message unchanged.
 */
using System;

namespace Evvovio.Data
{
    /// <summary>
    /// Represents exceptions during a save operation.
    /// </summary>
    public class DataSaveException : DataException
    {
        #region Constants

        private const string DefaultMessage = "Cannot save the changes.";

        #endregion

        #region Constructors

        public DataSaveException()
            : this(DefaultMessage)
        {
        }

        public DataSaveException(string message)
            : base(message)
        {
        }

        public DataSaveException(Exception innerException)
            : this(DefaultMessage, innerException)
        {
        }

        public DataSaveException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        #endregion
    }
}
