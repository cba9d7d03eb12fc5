namespace Evvovio.Core.EventBus
{
    /// <summary>
    /// Base class for event bus handlers.
    /// </summary>
    /// <typeparam name="TEvent">The type of event that this event bus handler can handle.</typeparam>
    public abstract class EventBusHandler<TEvent> : IEventBusHandler
        where TEvent : IBusEvent
    {
        /// <summary>
        /// Processes the busEvent.
        /// </summary>
        /// <param name="busEvent">The bus event.</param>
        public abstract void ProcessInternal(TEvent busEvent);

        /// <summary>
        /// Checks whether the busEvent can be processed. Use this method to specify a filter for incoming events.
        /// </summary>
        /// <param name="busEvent">The busEvent.</param>
        /// <returns>Informs whether this handler can process the busEvent.</returns>
        public virtual bool CanProcess(IBusEvent busEvent)
        {
            // Overrides should still return false for events that are not TEvent, because Process
            // casts without checking.
            return busEvent is TEvent;
        }

        /// <summary>
        /// Processes the busEvent. Do not overwrite this method, but ProcessInternal.
        /// </summary>
        /// <param name="busEvent">The busEvent.</param>
        public void Process(IBusEvent busEvent)
        {
            // The cast throws if the caller skipped CanProcess.
            this.ProcessInternal((TEvent)busEvent);
        }
    }
}
