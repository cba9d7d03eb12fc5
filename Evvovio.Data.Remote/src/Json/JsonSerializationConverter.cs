/*
 * Base types for converters that write a given type to JSON: the non-generic class exposes the
 * handled type and an object-typed entry, and the generic class reports typeof(T) and forwards by
 * casting.
 */
namespace Evvovio.Data.Remote.Json;

public abstract class JsonSerializationConverter
{
    public abstract Type HandledType { get; }

    public abstract void Serialize(Action<SerializationState, object?> baseCallback, SerializationState state, object? value);
}

public abstract class JsonSerializationConverter<T>: JsonSerializationConverter
{
    public abstract void Serialize(Action<SerializationState, object?> baseCallback, SerializationState state, T value);
    
    public override Type HandledType => typeof(T);
    
    /// <summary>
    /// A value that is not a T makes this cast throw InvalidCastException.
    /// </summary>
    public override void Serialize(Action<SerializationState, object?> baseCallback, SerializationState state, object? value) => Serialize(baseCallback, state, (T)value!);
}
