using System;

namespace Evvovio.Core.RecurringTasks
{
    /// <summary>
    /// Recurs on a given time.
    /// </summary>
    /// <seealso cref="Evvovio.Core.RecurringTasks.IRecurrence" />
    public class OneTimeOccurence : IRecurrence
    {
        private TimeSpan? timeSpan;

        /// <summary>
        /// Initializes a new instance of the <see cref="OneTimeOccurence"/> class.
        /// </summary>
        /// <param name="delay">The delay.</param>
        public OneTimeOccurence(TimeSpan delay)
        {
            // The delay is not validated; a zero or negative value reaches Timer.Interval, which
            // may reject it.
            timeSpan = delay;
        }

        /// <inheritdoc />
        public TimeSpan? DurationUntilNextRecurrence()
        {
            var returnValue = timeSpan;

            // The delay is handed out only once; later calls return null, and the timer is not
            // restarted.
            if (timeSpan != null)
                timeSpan = null;

            return returnValue;
        }
    }
}
