/*
 * Feeds a Utf8JsonReader from a stream in pooled chunks and keeps an id-to-object table for
 * references met while reading. CreateReader starts a reader on the first chunk. When that reader
 * runs out, UpdateReader keeps its unconsumed bytes, tops the buffer up from the stream and
 * replaces the reader, carrying over its state. Dispose hands the buffer back to the pool and
 * disposes the stream, which this class owns.
 */
using Evvovio.Core;
using Evvovio.Core.Extensions;
using System.Buffers;
using System.Text.Json;

namespace Evvovio.Data.Remote.Json;

public sealed class DeserializationState : IDisposable
{
    /// <summary>
    /// This is a minimum only: ArrayPool may hand out a longer array, so all later code goes by
    /// buffer.Length.
    /// </summary>
    private const int InitialBufferSize = 10000;

    private readonly Stream stream;
    private Dictionary<int, object?>? references;
    private byte[]? buffer;

    public DeserializationState(Stream stream, JsonOptions? jsonOptions = null)
    {
        ArgumentGuard.ThrowIfNull(stream, nameof(stream));

        this.stream = stream;

        references = new Dictionary<int, object?>();
        buffer = ArrayPool<byte>.Shared.Rent(InitialBufferSize);

        // The first reads fill the buffer until it is full or the stream ends. Any unfilled tail
        // is cleared.
        var initialRead = FillFromStream(buffer);
        Array.Clear(buffer, initialRead, buffer.Length - initialRead);
        JsonOptions = jsonOptions ?? new JsonOptions();
    }

    /// <summary>
    /// Without Dispose, the finalizer still returns the buffer but leaves the stream alone, as
    /// managed objects may already be finalized.
    /// </summary>
    ~DeserializationState()
    {
        Dispose(false);
    }

    public JsonOptions JsonOptions { get; }

    /// <summary>
    /// Take a 10000-byte buffer. If 9990 bytes were consumed, the last 10 move to the front and up
    /// to 9990 more are read behind them. If nothing was consumed, one token fills the whole
    /// buffer, so a 20000-byte array is rented, the 10000 bytes are copied in and the rest is
    /// filled. If everything was consumed, the buffer is simply refilled.
    /// </summary>
    public void UpdateReader(ref Utf8JsonReader reader)
    {
        var remaining = 0;
        var readerByte = buffer!.Length;

        if (reader.BytesConsumed < readerByte)
        {
            var remainingBytes = buffer.AsSpan((int)reader.BytesConsumed);
            remaining = remainingBytes.Length;

            var shouldExtend = remaining == buffer.Length;
            var tempBuffer = shouldExtend ? ArrayPool<byte>.Shared.Rent(buffer.Length * 2) : buffer;
            remainingBytes.CopyTo(tempBuffer);

            readerByte = FillFromStream(tempBuffer.AsSpan(remainingBytes.Length));

            if (shouldExtend)
            {
                ArrayPool<byte>.Shared.Return(buffer, false);
            }

            buffer = tempBuffer;

        }
        else
        {
            readerByte = FillFromStream(buffer);
        }

        var totalBytesRead = readerByte + remaining;

        var isFinalBlock = false;
        // A fill shorter than the buffer means the stream has ended, so the new reader is told
        // this is the final block.
        if (totalBytesRead < buffer.Length)
        {
            Array.Clear(buffer, totalBytesRead, buffer.Length - totalBytesRead);
            isFinalBlock = true;
        }

        // Passing CurrentState keeps the reader's nesting depth and position within objects across
        // the buffer swap.
        reader = new Utf8JsonReader(buffer, isFinalBlock, reader.CurrentState);
    }

    private int FillFromStream(Span<byte> target)
        => stream.ReadAtLeast(target, target.Length, throwOnEndOfStream: false);

    /// <summary>
    /// The reader always starts with isFinalBlock false; only UpdateReader sets the final-block
    /// flag.
    /// </summary>
    public Utf8JsonReader CreateReader()
    {
        return new Utf8JsonReader(buffer, false, new JsonReaderState());
    }

    /// <summary>
    /// Throws ArgumentOutOfRangeException both for an unknown id and for an id stored as null, so
    /// SetReference(3, null) followed by GetReference(3) throws.
    /// </summary>
    public object? GetReference(int id)
    {
        if (!references!.TryGetValue(id, out var result) || result == null)
        {
            throw new ArgumentOutOfRangeException(nameof(id), "Ref id not found");
        }

        return result;
    }

    public T? GetReference<T>(int id)
    {
        return (T?)GetReference(id);
    }

    /// <summary>
    /// Negative ids are rejected, and setting an existing id replaces its object.
    /// </summary>
    public void SetReference(int id, object? item)
    {
        if (id < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(id), "Ref id must not be negative");
        }

        references![id] = item;
    }

    public void Dispose()
    {
        Dispose(true);

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Nulling the fields makes a second call skip returning the buffer again. After disposal, the
    /// other members fail on the null fields.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            stream.Dispose();
        }

        if (buffer != null)
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }

        if (references != null)
        {
            references.Clear();
        }

        buffer = null;
        references = null;
    }
}
