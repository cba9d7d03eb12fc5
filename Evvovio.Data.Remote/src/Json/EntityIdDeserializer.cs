/*
 * Reads a JSON object into an EntityId, copying its Id and TypeName string values and stopping
 * with the reader on the closing brace.
 */
using System.Text.Json;

namespace Evvovio.Data.Remote.Json;

public class EntityIdDeserializer : JsonDeserializationConverter
{
    public override Type HandledType => typeof(EntityId);

    public override object? Deserialize(ref Utf8JsonReader reader,
        DeserializationState state, DeserializationCallback baseCallback)
    {
        var entityId = new EntityId();

        // Steps off the starting token so the loop begins on a property name; for {} it lands on
        // EndObject and an empty EntityId is returned.
        reader.EnsureRead(state);
        while (reader.TokenType != JsonTokenType.EndObject)
        {
            var propName = reader.GetString();
            reader.EnsureRead(state);

            // Other property names set nothing.
            switch (propName)
            {
                case "Id":
                    entityId.Id = reader.GetString();
                    break;
                case "TypeName":
                    entityId.TypeName = reader.GetString()!;
                    break;
            }

            // Moves from the value to the next property name or the closing brace.
            reader.EnsureRead(state);
        }

        return entityId;
    }
}
