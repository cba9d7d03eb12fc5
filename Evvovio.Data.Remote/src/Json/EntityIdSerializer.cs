/*
 * Writes an EntityId as an object tagged with $Type EntityId, followed by its TypeName and Id.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using static System.Text.Json.JsonEncodedText;

namespace Evvovio.Data.Remote.Json;

public class EntityIdSerializer : JsonSerializationConverter<EntityId>
{
    private static readonly JsonEncodedText PropTypeName = Encode("TypeName");
    private static readonly JsonEncodedText PropId = Encode("Id");
    private static readonly JsonEncodedText PropType = Encode("$Type");

    public override void Serialize([NotNull] Action<SerializationState, object?> baseCallback,
        [NotNull] SerializationState state, [NotNull] EntityId value)
    {
        state.Writer.WriteStartObject();
        state.Writer.WriteString(PropType, "EntityId");

        state.Writer.WriteString(PropTypeName, value.TypeName);
        // Id is written through ToString, so any id type comes back from EntityIdDeserializer as a
        // string. A null Id throws here.
        state.Writer.WriteString(PropId, value.Id!.ToString());

        state.Writer.WriteEndObject();
    }
}
