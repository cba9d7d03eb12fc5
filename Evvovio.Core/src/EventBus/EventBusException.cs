using System;

namespace Evvovio.Core.EventBus
{
    /// <summary>
    /// Represents an <see cref="Exception"/> that occurred while sending or handling <see cref="IBusEvent"/>.
    /// </summary>
    public class EventBusException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventBusException"/> class.
        /// </summary>
        public EventBusException()
            : this("Error occurred in event bus")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventBusException"/> class.
        /// </summary>
        /// <param name="message">The <see cref="Exception.Message">Exception message</see>.</param>
        public EventBusException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventBusException"/> class.
        /// </summary>
        /// <param name="message">The <see cref="Exception.Message">Exception message</see>.</param>
        /// <param name="innerException">The <see cref="Exception.InnerException">inner exception</see>.</param>
        public EventBusException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
