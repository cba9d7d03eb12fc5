using Evvovio.Core.Collections;
using Serilog.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Evvovio.Core.Logging
{
    /// <summary>
    /// Circular log buffer containing formatted log messages.
    /// </summary>
    public class BufferedInMemorySinkBuffer : IEnumerable<(LogEventLevel level, string message)>
    {
        /// <summary>
        /// The starting capacity is 100 entries; SetRingBufferSize replaces this instance.
        /// </summary>
        public ConcurrentRingBuffer<(LogEventLevel level, string message)> RingBuffer { get; private set; } = new ConcurrentRingBuffer<(LogEventLevel level, string message)>(100);

        /// <summary>
        /// Sets the internal ring buffer size.
        /// If the size does not match an existing instance will be replaced by a instance with the given size. 
        /// </summary>
        /// <param name="size"></param>
        public void SetRingBufferSize(int size)
        {
            // Count() here is the number of entries enumerated; a buffer whose entry count differs
            // from the size is replaced and its entries are lost.
            if (size != RingBuffer.Count())
            {
                // The old buffer is disposed first, so readers still holding it may fail.
                RingBuffer.Dispose();
                RingBuffer = new ConcurrentRingBuffer<(LogEventLevel, string)>(size);
            }
        }

        /// <inheritdoc />
        public IEnumerator<(LogEventLevel level, string message)> GetEnumerator()
        {
            return RingBuffer.GetEnumerator();
        }

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
