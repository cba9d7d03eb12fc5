using System.Buffers;

namespace Evvovio.Data.Remote.Json;

/// <summary>
/// Reads and writes the JSON format that server and clients share.
/// </summary>
public interface IJsonSerializer
{
    T Deserialize<T>(Stream stream, JsonOptions? options = null);

    object? Deserialize(Stream stream, Type type, JsonOptions? options = null);

    Task SerializeAsync(object? value, IBufferWriter<byte> buffer, JsonOptions? options = null);

    void Serialize(object? value, IBufferWriter<byte> buffer, JsonOptions? options = null);
}
