using System;
using System.Collections.Generic;

namespace Evvovio.Core.EventBus
{
    /// <summary>
    /// Sends events to the handlers that can process them.
    /// </summary>
    public interface IEventBusService
    {
        /// <summary>
        /// Event which is raised when an event should be processed.
        /// </summary>
        event EventHandler<ValueEventArgs<IBusEvent>>? EventRaised;

        /// <summary>
        /// Gets the handlers.
        /// </summary>
        IList<IEventBusHandler> Handlers { get; }

        /// <summary>
        /// Send the busEvent to all handlers that can process it.
        /// </summary>
        void Send(IBusEvent busEvent);
    }
}
