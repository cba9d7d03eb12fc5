using System;

namespace Evvovio.Data
{
    /// <summary>
    /// Represents generic exceptions during the Save and Query operations.
    /// </summary>
    public class DataException : Exception
    {
        #region Constructors

        /// <summary>
        /// Base of every data exception here, so a single catch handles query and save failures
        /// alike.
        /// </summary>
        public DataException() : base()
        {
        }

        public DataException(string message)
            : base(message)
        {
        }

        public DataException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        #endregion
    }
}
