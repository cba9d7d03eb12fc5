namespace Evvovio.Core.EventBus
{
    /// <summary>
    /// A handler of events sent over the event bus.
    /// </summary>
    public interface IEventBusHandler
    {
        /// <summary>
        /// Checks whether the busEvent can be processed.
        /// </summary>
        bool CanProcess(IBusEvent busEvent);

        /// <summary>
        /// Processes the busEvent.
        /// </summary>
        void Process(IBusEvent busEvent);
    }
}
