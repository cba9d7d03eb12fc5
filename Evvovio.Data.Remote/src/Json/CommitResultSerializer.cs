/*
 * Writes a CommitResult as the JSON object that CommitResultDeserializer reads back by property
 * name. Validation messages are written inline as small objects. The inserted and updated object
 * lists are passed whole to baseCallback, which must write one JSON value for each.
 */
using Evvovio.Validation;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace Evvovio.Data.Remote.Json;

/// <summary>
/// Writes GeneralError, IsConcurrencyError, then ValidationErrors, InsertedObjects and
/// UpdatedObjects.
/// </summary>
public class CommitResultSerializer : JsonSerializationConverter<CommitResult>
{
    /// <summary>
    /// These names must match the string cases in CommitResultDeserializer. Renaming one side drops
    /// that field on read, because unknown names are skipped there.
    /// </summary>
    private static readonly JsonEncodedText PropLevel = JsonEncodedText.Encode("Level");
    private static readonly JsonEncodedText PropMessage = JsonEncodedText.Encode("Message");
    private static readonly JsonEncodedText PropMember = JsonEncodedText.Encode("Member");

    private static readonly JsonEncodedText PropGeneralError = JsonEncodedText.Encode("GeneralError");
    private static readonly JsonEncodedText PropIsConcurrencyError = JsonEncodedText.Encode("IsConcurrencyError");
    private static readonly JsonEncodedText PropValidationErrors = JsonEncodedText.Encode("ValidationErrors");

    private static readonly JsonEncodedText PropInsertedObjects = JsonEncodedText.Encode("InsertedObjects");
    private static readonly JsonEncodedText PropUpdatedObjects = JsonEncodedText.Encode("UpdatedObjects");

    public override void Serialize([NotNull] Action<SerializationState, object?> baseCallback,
        [NotNull] SerializationState state, [NotNull] CommitResult value)
    {
        var writer = state.Writer;
        writer.WriteStartObject();

        // A null GeneralError is written as JSON null, which the deserializer's GetString turns
        // back into null.
        writer.WriteString(PropGeneralError, value.GeneralError);
        writer.WriteBoolean(PropIsConcurrencyError, value.IsConcurrencyError);

        writer.WritePropertyName(PropValidationErrors);
        writer.WriteStartArray();
        foreach (var error in value.ValidationErrors)
        {
            writer.WriteStartObject();

            // Level is written by a writer extension and read back with GetEnum, so both must
            // agree on the enum's JSON form.
            writer.WriteProperty(PropLevel, error.Level);
            writer.WriteString(PropMessage, error.Message);
            writer.WriteString(PropMember, error.Member);

            writer.WriteEndObject();
        }
        writer.WriteEndArray();

        writer.WritePropertyName(PropInsertedObjects);
        baseCallback(state, value.InsertedObjects);

        writer.WritePropertyName(PropUpdatedObjects);
        baseCallback(state, value.UpdatedObjects);

        writer.WriteEndObject();
    }
}
