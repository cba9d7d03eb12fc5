/*
 * Base for converters that read one HandledType from a UTF-8 JSON reader, given shared state and a
 * base callback.
 */
using System.Text.Json;

namespace Evvovio.Data.Remote.Json;

public abstract class JsonDeserializationConverter
{
    public abstract Type HandledType { get; }

    public abstract object? Deserialize(ref Utf8JsonReader reader, DeserializationState state, DeserializationCallback baseCallback);
}
