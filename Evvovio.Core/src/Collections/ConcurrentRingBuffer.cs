using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Evvovio.Core.Localization;

namespace Evvovio.Core.Collections;

/// <summary>
/// Represents a concurrent ring buffer.
/// </summary>
/// <typeparam name="T">The type of items managed inside the buffer.</typeparam>
public class ConcurrentRingBuffer<T> : IEnumerable<T>, IDisposable
{
    private static readonly ILocalizationService Localizer = Core.Localizer.Instance;

    private readonly int limit;
    private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1);
    /// <summary>
    /// When reset, new Add calls block while Clear swaps the buffer.
    /// </summary>
    private readonly ManualResetEventSlim allowedToAdd = new ManualResetEventSlim(true);

    private int writeCount;
    private int counterForWriting;
    private bool disposed;

    /// <summary>
    /// The value starts at 0, so the first Add is stamped 1 after the increment. Clear resets it
    /// to 0, so the first stamp after a clear is 1.
    /// </summary>
    private long counterForSorting = 0;
    private (long counter, T value)[] ringBuffer;

    /// <summary>
    ///  Initializes a new instance of the 'ConcurrentRingBuffer' class.
    /// </summary>
    /// <param name="size">Size of the ring.</param>
    public ConcurrentRingBuffer(int size)
    {
        if (size < 1)
        {
            throw new ArgumentException(ConcurrentRingBuffer<T>.Localizer.Localize("Invalid buffer size of {0}, ringbuffer size needs to be greater than 0", size));
        }

        this.limit = size;
        this.ringBuffer = new (long counter, T value)[size];
    }

    /// <summary>
    /// Finalizes an instance of the 'ConcurrentRingBuffer' class.
    /// </summary>
    ~ConcurrentRingBuffer()
    {
        this.Dispose(false);
    }

    /// <summary>
    /// Adds an entry to the ring buffer.
    /// </summary>
    /// <param name="elem">The element to add.</param>
    public void Add(T elem)
    {
        this.allowedToAdd.Wait();

        // This counts writers in flight so Clear can wait until no Add is mid-write.
        Interlocked.Increment(ref this.writeCount);

        // Each Add claims a unique slot and a unique order stamp, so concurrent writers never
        // share an index. Once the limit is reached, the oldest slots are overwritten.
        this.ringBuffer[(Interlocked.Increment(ref this.counterForWriting) - 1) % this.limit] = (Interlocked.Increment(ref this.counterForSorting), elem);

        Interlocked.Decrement(ref this.writeCount);
    }

    /// <summary>
    /// Erases all buffered entries.
    /// </summary>
    public void Clear()
    {
        this.semaphore.Wait();
        this.allowedToAdd.Reset();

        // Adds that passed Wait before Reset may still be writing. The loop spins until they
        // finish, so none can write into the old array after it is replaced.
        while (this.writeCount != 0)
        {
            Thread.Sleep(1);
        }

        Interlocked.Exchange(ref this.counterForWriting, 0);
        Interlocked.Exchange(ref this.counterForSorting, 0);

        // A fresh array is used so empty slots hold default values again, which the enumerator
        // skips.
        this.ringBuffer = new (long counter, T value)[this.ringBuffer.Length];

        this.allowedToAdd.Set();
        this.semaphore.Release();
    }

    /// <summary>
    /// Releases all resources of the ring buffer.
    /// </summary>
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Gets an enumerator that allows the enumeration of all ring buffer entries.
    /// </summary>
    /// <returns>An enumerator that can be used to enumerate the buffer entries.</returns>
    public IEnumerator<T> GetEnumerator()
    {
        this.semaphore.Wait();
        // Slots equal to default, meaning empty ones, are skipped, and the rest are ordered oldest
        // first by stamp. The list is a snapshot and does not change with later Adds.
        List<T> snapshot = this.ringBuffer.Where(x => !x.Equals(default)).OrderBy(x => x.counter).Select(x => x.value).ToList();
        this.semaphore.Release();

        return snapshot.GetEnumerator();
    }

    /// <inheritdoc />
    IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

    /// <summary>
    /// Releases all resources of the ring buffer if 'disposing' is set to 'true'.
    /// </summary>
    /// <param name="disposing"><see langword="true"/> to release managed resources, otherwise <see langword="false"/></param>
    protected virtual void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }

        if (disposing)
        {
            this.semaphore.Dispose();
            this.allowedToAdd.Dispose();
        }

        this.disposed = true;
    }
}
