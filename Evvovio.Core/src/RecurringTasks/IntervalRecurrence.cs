using Evvovio.Core.Localization;
using System;

namespace Evvovio.Core.RecurringTasks
{
    /// <summary>
    /// Recurs on a given time interval.
    /// </summary>
    /// <seealso cref="Evvovio.Core.RecurringTasks.IRecurrence" />
    public class IntervalRecurrence : IRecurrence
    {
        private readonly TimeSpan interval;

        private static readonly ILocalizationService Localizer = Core.Localizer.Instance;

        /// <summary>
        /// Initializes a new instance of the <see cref="IntervalRecurrence"/> class.
        /// </summary>
        /// <param name="interval">The interval.</param>
        /// <exception cref="ArgumentOutOfRangeException">interval must be greater than zero.</exception>
        public IntervalRecurrence(TimeSpan interval)
        {
            // Zero and negative intervals are rejected because the timer needs a positive
            // Interval.
            if (interval <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(interval), Localizer.Localize("Duration must be greater than zero"));
            }

            this.interval = interval;
        }

        /// <inheritdoc />
        public TimeSpan? DurationUntilNextRecurrence()
        {
            // The same interval is returned every time, so the task repeats until it is removed.
            return interval;
        }
    }
}
