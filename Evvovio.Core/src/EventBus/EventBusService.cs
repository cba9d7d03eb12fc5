using System;
using System.Collections.Generic;
using System.Linq;
using Evvovio.Core.Logging;

namespace Evvovio.Core.EventBus
{
    /// <summary>
    /// Simple implementation of an event bus for handling events that are internal of Evvovio for example processing items after a long running task finished.
    /// For decoupling of plugins there exists the IPluginService which uses glow.IntegrationManager to communicate between Evvovio and plugins.
    /// </summary>
    public class EventBusService : IEventBusService
    {
        /// <summary>
        /// The logger for this class.
        /// </summary>
        private static readonly Serilog.ILogger Log = Serilog.Log.Logger.ForCurrentClass();

        /// <summary>
        /// Event which is raised when an event should be processed.
        /// </summary>
        public event EventHandler<ValueEventArgs<IBusEvent>>? EventRaised;

        /// <summary>
        /// Gets the handlers for pre defined Evvovio item events.
        /// </summary>
        /// <value>
        /// The handlers.
        /// </value>
        public IList<IEventBusHandler> Handlers { get; } = new List<IEventBusHandler>();

        /// <summary>
        /// Send the busEvent to all handlers that can process it.
        /// </summary>
        /// <param name="busEvent">The busEvent.</param>
        public virtual void Send(IBusEvent busEvent)
        {
            ArgumentGuard.ThrowIfNull(busEvent, nameof(busEvent));

            Log.Debug("Service bus event {event} raised", busEvent);
            Log.Debug("Invoke EventRaised-Event for event {event}", busEvent);

            try
            {
                // Subscribers run before the handlers. An exception here stops the send, so no
                // handler is called.
                this.EventRaised?.Invoke(this, new ValueEventArgs<IBusEvent>(busEvent));
                Log.Debug("Finished invoking EventRaised-Event for event {event}", busEvent);
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Error while processing event {event} by a custom handler in the EventRaised-Event.", busEvent);
                throw new EventBusException(
                    $"Error while processing event {busEvent} by a custom handler in the EventRaised-Event.",
                    exc);
            }

            // Handlers run in registration order, and the first failure aborts the rest. The list
            // is enumerated while sending, so changing it inside a handler throws.
            foreach (var handler in this.Handlers.Where(x => x.CanProcess(busEvent)))
            {
                Log.Debug("Start processing service bus event {event} by handler {handler}", busEvent, handler);
                try
                {
                    handler.Process(busEvent);
                    Log.Debug("Finished processing service bus event {event} by handler {handler}", busEvent, handler);
                }
                catch (Exception exc)
                {
                    Log.Error(exc, "Error while processing event {event} by handler {handler}", busEvent, handler);
                    throw new EventBusException($"Error while processing event {busEvent} by handler {handler}", exc);
                }
            }
        }
    }
}
