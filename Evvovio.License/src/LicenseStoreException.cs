namespace Evvovio.License
{
    using System;

    /// <summary>
    /// Represents the exception which occurs during an access to the persistant tag.
    /// </summary>
    /// <seealso cref="System.Exception" />
    public class LicenseStoreException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseStoreException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        internal LicenseStoreException(string message) : base(message)
        {
        }
    }
}
