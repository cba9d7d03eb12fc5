using Serilog;
using Serilog.Configuration;
using Serilog.Events;
using System;

namespace Evvovio.Core.Logging
{
    /// <summary>
    /// Adds the WriteTo.BufferedInMemory() extension method to <see cref="LoggerConfiguration"/>.
    /// </summary>
    public static class BufferedInMemorySinkExtensions
    {
        /// <summary>
        /// Adds a sink that stores formatted log events in a specified ringbuffer within memory.
        /// </summary>
        /// <param name="sinkConfiguration">Logger sink configuration.</param>
        /// <param name="ringBufferSize">The total capacity of the ring-buffer.</param>
        /// <param name="outputTemplate">A message template describing the format used to write to the sink.
        /// the default is <code>"[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}"</code>.</param>
        /// <param name="formatProvider">Supplies culture-specific formatting information, or null.</param>
        /// <returns>Logger configuration, allowing configuration to continue.</returns>
        public static LoggerConfiguration BufferedInMemory(
            this LoggerSinkConfiguration sinkConfiguration,
            int ringBufferSize = 100,
            string outputTemplate = "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}",
            IFormatProvider? formatProvider = null)
        {
            // Debug is the level floor for this sink.
            const LogEventLevel minimumLogEventLevel = LogEventLevel.Debug;

            // With a null sinkConfiguration this returns null instead of throwing.
            return sinkConfiguration?.Sink(new BufferedInMemorySink(ringBufferSize, outputTemplate, formatProvider), minimumLogEventLevel)!;
        }
    }
}
