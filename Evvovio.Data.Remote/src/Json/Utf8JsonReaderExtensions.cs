using System.Text.Json;

namespace Evvovio.Data.Remote.Json;

/// <summary>
/// Reader helpers shared by the serializers and the generated serializer.
/// </summary>
public static class Utf8JsonReaderExtensions
{
    /// <summary>
    /// Reads the next token, refilling the buffer from the stream while the token is incomplete.
    /// </summary>
    public static void EnsureRead(this ref Utf8JsonReader reader, DeserializationState state)
    {
        while (!reader.Read())
        {
            if (reader.IsFinalBlock)
            {
                throw new JsonException("Unexpected end of JSON data.");
            }

            state.UpdateReader(ref reader);
        }
    }

    /// <summary>
    /// Enums are written by name; a number is accepted too (the expression serializer writes
    /// ExpressionType as a number).
    /// </summary>
    public static T GetEnum<T>(this ref Utf8JsonReader reader)
        where T : struct, Enum
        => (T)reader.GetEnum(typeof(T));

    public static object GetEnum(this ref Utf8JsonReader reader, Type enumType)
        => reader.TokenType == JsonTokenType.Number
            ? Enum.ToObject(enumType, reader.GetInt64())
            : Enum.Parse(enumType, reader.GetString()!);

    /// <summary>
    /// TimeSpans are written as ticks.
    /// </summary>
    public static TimeSpan GetTimeSpan(this ref Utf8JsonReader reader)
        => TimeSpan.FromTicks(reader.GetInt64());

    /// <summary>
    /// DateTimes are written as a number (ticks).
    /// </summary>
    public static DateTime GetDateTimeFromBinary(this ref Utf8JsonReader reader)
        => DateTime.FromBinary(reader.GetInt64());
}
