/*
 * Serilog sink that renders each log event to text with an output template and stores the level
 * and text in one ring buffer, shared by every instance through the static Instance property;
 * readers enumerate that buffer.
 */
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;
using System;
using System.IO;

namespace Evvovio.Core.Logging
{
    /// <summary>
    /// An buffered in-memory sink, publishes log-events to the <see cref="Instance" />-ringbuffer.
    /// </summary>
    /// <seealso cref="ILogEventSink"/>
    public sealed class BufferedInMemorySink : ILogEventSink
    {
        /// <summary>
        /// Gets the global circular buffer.
        /// </summary>
        public static BufferedInMemorySinkBuffer Instance { get; } = new BufferedInMemorySinkBuffer();

        private readonly string outputTemplate;

        private readonly IFormatProvider? formatProvider;

        public BufferedInMemorySink(int ringBufferSize, string outputTemplate, IFormatProvider? formatProvider = null)
        {
            // Constructing a sink may replace the shared buffer with a new, empty one of this
            // size, dropping the entries it held.
            Instance.SetRingBufferSize(ringBufferSize);
            this.outputTemplate = outputTemplate;
            this.formatProvider = formatProvider;
        }

        /// <inheritdoc />
        public void Emit(LogEvent? logEvent)
        {
            // Null events are ignored; a formatter is built for each event and its output is
            // captured in memory before being added.
            if (logEvent != null)
            {
                using var writer = new StringWriter();
                var formatter = new MessageTemplateTextFormatter(outputTemplate, formatProvider);

                formatter.Format(logEvent, writer);
                Instance.RingBuffer.Add((logEvent.Level, writer.GetStringBuilder().ToString()));
            }
        }
    }
}
