using System.Text.Json;

namespace Evvovio.Data.Remote.Json;

/// <summary>
/// Writer helpers for the generated serializer.
/// </summary>
public static class Utf8JsonWriterExtensions
{
    /// <summary>
    /// Writes a property in the form JsonSerializerBase writes the value: enums by name, Guids as
    /// strings, TimeSpans and DateTimes as ticks, null as null.
    /// </summary>
    public static void WriteProperty<T>(this Utf8JsonWriter writer, JsonEncodedText propertyName, T value)
    {
        switch (value)
        {
            case null:
                writer.WriteNull(propertyName);
                break;
            case Enum enumValue:
                writer.WriteString(propertyName, enumValue.ToString());
                break;
            case Guid guid:
                writer.WriteString(propertyName, guid.ToString());
                break;
            case TimeSpan timeSpan:
                writer.WriteNumber(propertyName, timeSpan.Ticks);
                break;
            case DateTime dateTime:
                writer.WriteNumber(propertyName, dateTime.Ticks);
                break;
            default:
                writer.WritePropertyName(propertyName);
                JsonSerializer.Serialize(writer, (object)value);
                break;
        }
    }
}
