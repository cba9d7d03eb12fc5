/*
 * Exception for failed queries. Both constructors that take no message use a fixed default text,
 * so a caller can wrap an inner exception without writing its own message.
 */
using System;

namespace Evvovio.Data
{
    /// <summary>
    /// Provides exceptions during a query operation.
    /// </summary>
    public class DataQueryException : DataException
    {
        #region Constants

        /// <summary>
        /// A plain literal that is not passed through the localizer.
        /// </summary>
        private const string DefaultMessage = "Cannot query the server.";

        #endregion

        #region Constructors

        public DataQueryException()
            : this(DefaultMessage)
        {
        }

        public DataQueryException(string message)
            : base(message)
        {
        }

        public DataQueryException(Exception innerException)
            : this(DefaultMessage, innerException)
        {
        }

        public DataQueryException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        #endregion
    }
}
