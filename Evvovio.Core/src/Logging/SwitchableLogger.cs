using Serilog;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Threading;

namespace Evvovio.Core.Logging
{
    /// <summary>
    /// A logger that forwards to an exchangeable logger, so a reloaded configuration takes effect
    /// for everyone holding this instance.
    /// </summary>
    public sealed class SwitchableLogger : ILogger
    {
        private ILogger current = Logger.None;

        /// <summary>
        /// Replaces the logger that events are forwarded to and disposes the previous one.
        /// </summary>
        /// <param name="logger">The new logger.</param>
        /// <param name="clearInMemoryBuffer">Clears the in-memory log buffer when set.</param>
        public void Set(ILogger logger, bool clearInMemoryBuffer)
        {
            var previous = Interlocked.Exchange(ref current, logger ?? Logger.None);

            if (clearInMemoryBuffer)
            {
                BufferedInMemorySink.Instance.RingBuffer.Clear();
            }

            if (previous != Logger.None && previous is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }

        /// <inheritdoc />
        public void Write(LogEvent logEvent)
        {
            current.Write(logEvent);
        }

        /// <inheritdoc />
        public bool IsEnabled(LogEventLevel level)
        {
            return current.IsEnabled(level);
        }
    }
}
