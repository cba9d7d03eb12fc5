/*
 * Writes a CommitData as one JSON object: a WriteBack flag, then the insert, update and delete
 * arrays, in that fixed order. Entities, values and collections are handed to baseCallback. Each
 * time, the property name is already pending on the shared writer, so the callback must write
 * exactly one JSON value. Update operation ids are written directly by WriteId, while delete ids
 * go through baseCallback. Everything is written straight to state.Writer as it is visited.
 */
using Evvovio.Data;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using static System.Text.Json.JsonEncodedText;

namespace Evvovio.Data.Remote.Json;

public class CommitDataSerializer : JsonSerializationConverter<CommitData>
{
    private static readonly JsonEncodedText PropWriteBack = Encode("WriteBack");
    private static readonly JsonEncodedText PropInsertOperations = Encode("InsertOperations");
    private static readonly JsonEncodedText PropUpdateOperations = Encode("UpdateOperations");
    private static readonly JsonEncodedText PropDeleteOperations = Encode("DeleteOperations");

    private static readonly JsonEncodedText PropExpression = Encode("Expression");

    private static readonly JsonEncodedText PropObjectId = Encode("ObjectId");
    private static readonly JsonEncodedText PropTypeName = Encode("TypeName");
    private static readonly JsonEncodedText PropValue = Encode("Value");

    private static readonly JsonEncodedText PropUpdateValues = Encode("UpdateValues");
    private static readonly JsonEncodedText PropUpdateCollections = Encode("UpdateCollections");
    private static readonly JsonEncodedText PropPropertyPath = Encode("PropertyPath");
    private static readonly JsonEncodedText PropIsCleared = Encode("IsCleared");
    private static readonly JsonEncodedText PropAddedIds = Encode("AddedIds");
    private static readonly JsonEncodedText PropAddedObjects = Encode("AddedObjects");
    private static readonly JsonEncodedText PropRemovedIds = Encode("RemovedIds");

    public override void Serialize([NotNull] Action<SerializationState, object?> baseCallback,
        [NotNull] SerializationState state, [NotNull] CommitData value)
    {
        var writer = state.Writer;

        writer.WriteStartObject();

        writer.WriteBoolean(PropWriteBack, value.WriteBack);

        writer.WritePropertyName(PropInsertOperations);
        writer.WriteStartArray();
        // Only each item's Value is written, so the array holds bare entities with no wrapping
        // object or key.
        foreach (var op in value.InsertOperations)
        {
            baseCallback(state, op.Value);
        }
        writer.WriteEndArray();

        writer.WritePropertyName(PropUpdateOperations);
        writer.WriteStartArray();
        foreach (var update in value.UpdateOperations)
        {
            // Each update becomes an object with TypeName, ObjectId, UpdateValues and
            // UpdateCollections. Both inner arrays are written even when they have no items, as
            // [].
            writer.WriteStartObject();
            writer.WriteString(PropTypeName, update.TypeName);
            writer.WritePropertyName(PropObjectId);
            WriteId(writer, update.ObjectId);

            writer.WritePropertyName(PropUpdateValues);
            writer.WriteStartArray();
            foreach (var updateValue in update.UpdateValues)
            {
                writer.WriteStartObject();
                writer.WriteString(PropPropertyPath, updateValue.PropertyPath);
                writer.WritePropertyName(PropValue);
                baseCallback(state, updateValue.Value);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();

            writer.WritePropertyName(PropUpdateCollections);
            writer.WriteStartArray();
            foreach (var collection in update.UpdateCollections)
            {
                writer.WriteStartObject();

                writer.WriteString(PropPropertyPath, collection.PropertyPath);
                writer.WriteBoolean(PropIsCleared, collection.IsCleared);

                // The added objects, added ids and removed ids are each passed whole to
                // baseCallback, so each appears as whatever single value the callback produces for
                // that collection.
                writer.WritePropertyName(PropAddedObjects);
                baseCallback(state, collection.AddedObjects);

                writer.WritePropertyName(PropAddedIds);
                baseCallback(state, collection.AddedIds);

                writer.WritePropertyName(PropRemovedIds);
                baseCallback(state, collection.RemovedIds);

                writer.WriteEndObject();
            }
            writer.WriteEndArray();
            writer.WriteEndObject();
        }
        writer.WriteEndArray();

        writer.WritePropertyName(PropDeleteOperations);
        writer.WriteStartArray();
        foreach (var op in value.DeleteOperations)
        {
            writer.WriteStartObject();
            writer.WriteString(PropTypeName, op.TypeName);
            writer.WritePropertyName(PropObjectId);
            // Unlike update ids, this id does not go through WriteId, so its JSON form is whatever
            // baseCallback writes for it.
            baseCallback(state, op.ObjectId);
            writer.WritePropertyName(PropExpression);
            baseCallback(state, op.Expression);
            writer.WriteEndObject();
        }
        writer.WriteEndArray();

        writer.WriteEndObject();
    }

    /// <summary>
    /// Writes an id as a bare JSON value; the caller has already written the property name. Only
    /// int, long and Guid are accepted, and anything else, including a null id, falls to default
    /// and throws NotSupportedException. For example, an int 42 becomes the number 42, while a Guid
    /// becomes a quoted string.
    /// </summary>
    private static void WriteId(Utf8JsonWriter writer, object id)
    {
        switch (id)
        {
            case int intId:
                writer.WriteNumberValue(intId);
                break;
            case long longId:
                writer.WriteNumberValue(longId);
                break;
            case Guid guidId:
                // Guid.ToString() gives the hyphenated 36-character form, so this id is a JSON
                // string rather than a number.
                writer.WriteStringValue(guidId.ToString());
                break;
            default:
                throw new NotSupportedException("Id type is not supported");
        }
    }
}
