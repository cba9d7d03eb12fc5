using System.Text.Json;

namespace Evvovio.Data.Remote.Json;

/// <summary>
/// Reads the value the reader stands on, typed by <paramref name="expectedType"/> where it is given.
/// </summary>
public delegate object? DeserializationCallback(ref Utf8JsonReader reader, DeserializationState state, Type? expectedType = null);
