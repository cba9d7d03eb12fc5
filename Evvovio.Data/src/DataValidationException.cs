/*
 * Save exception for validation failures that can carry a sequence of validation errors alongside
 * its message.
 */
using System;
using System.Collections.Generic;

namespace Evvovio.Data
{
    /// <summary>
    /// Represents validation exceptions during a save operation.
    /// </summary>
    public class DataValidationException : DataSaveException
    {
        #region Properties

        /// <summary>
        /// Starts as an empty array, so it is not null unless a caller passes null to the last
        /// constructor.
        /// </summary>
        public IEnumerable<object> ValidationErrors { get; } = Array.Empty<object>();

        #endregion

        #region Constructors

        public DataValidationException() : base()
        {
        }

        public DataValidationException(string message)
            : base(message)
        {
        }

        public DataValidationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Only this constructor sets the errors. The sequence reference is stored as given.
        /// </summary>
        public DataValidationException(string message, IEnumerable<object> validationMessages)
            : base(message)
        {
            this.ValidationErrors = validationMessages;
        }

        #endregion
    }
}
