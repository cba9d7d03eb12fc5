using System;

namespace Evvovio.Core.Configuration
{
    /// <summary>
    /// Represents an <see cref="Exception"/> for Solution configuration errors.
    /// </summary>
    public class ConfigurationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationException"/> class.
        /// </summary>
        public ConfigurationException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationException"/> class.
        /// </summary>
        /// <param name="message">The <see cref="Exception.Message">Exception message</see>.</param>
        public ConfigurationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationException"/> class.
        /// </summary>
        /// <param name="message">The <see cref="Exception.Message">Exception message</see>.</param>
        /// <param name="innerException">The <see cref="Exception.InnerException">inner exception</see>.</param>
        public ConfigurationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
