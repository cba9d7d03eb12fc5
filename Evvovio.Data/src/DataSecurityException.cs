/*
 * Save exception for security failures. It defines no default text of its own, so the
 * parameterless constructor ends up with DataSaveException's default message.
 */
using System;

namespace Evvovio.Data
{
    /// <summary>
    /// Represents security exceptions during a save operation.
    /// </summary>
    public class DataSecurityException : DataSaveException
    {
        #region Constructors

        public DataSecurityException() : base()
        {
        }

        public DataSecurityException(string message)
            : base(message)
        {
        }

        public DataSecurityException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        #endregion
    }
}
