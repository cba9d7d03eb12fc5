/*
 * Rebuilds a CommitResult from the JSON object written by CommitResultSerializer, matching
 * properties by name so their order does not matter. Each loop pass starts on a property name,
 * steps to its value, fills the matching member, then steps to the next name or the closing brace.
 * Object lists are read through baseCallback as IList<object> and appended, while validation
 * messages are parsed here by hand. A name with no case is passed over with a single read.
 */
using Evvovio.Core.Extensions;
using Evvovio.Metadata;
using Evvovio.Validation;
using System.Collections;
using System.Text.Json;

namespace Evvovio.Data.Remote.Json;

internal class CommitResultDeserializer : JsonDeserializationConverter
{
    public override Type HandledType => typeof(CommitResult);

    public override object? Deserialize(ref Utf8JsonReader reader,
        DeserializationState state, DeserializationCallback baseCallback)
    {
        var result = new CommitResult();

        // Called on the opening brace. This read moves to the first property name, or straight to
        // EndObject for an empty object.
        reader.EnsureRead(state);

        while (reader.TokenType != JsonTokenType.EndObject)
        {
            var propName = reader.GetString();

            reader.EnsureRead(state);

            switch (propName)
            {
                case "GeneralError":
                    result.GeneralError = reader.GetString();
                    break;
                case "IsConcurrencyError":
                    result.IsConcurrencyError = reader.GetBoolean();
                    break;
                case "InsertedObjects":
                    // The callback must leave the reader on the list's last token, so that the
                    // read at the end of the loop lands on the next property name.
                    var insertedObjects = (IList)baseCallback(ref reader, state, typeof(IList<object>))!;
                    result.InsertedObjects.AddRange(insertedObjects.Cast<object>());
                    break;
                case "UpdatedObjects":
                    var updatedObjects = (IList)baseCallback(ref reader, state, typeof(IList<object>))!;
                    result.UpdatedObjects.AddRange(updatedObjects.Cast<object>());
                    break;
                case "ValidationErrors":
                    var messages = DeserializeValidationMessages(ref reader, state);
                    result.ValidationErrors.AddRange(messages);
                    break;
            }

            reader.EnsureRead(state);
        }

        return result;
    }

    /// <summary>
    /// Entered on StartArray and left on EndArray, which the caller's final read then steps past.
    /// Each pass reads one token: a StartObject begins a message, and after its EndObject the next
    /// read finds another object or the array's end. An empty array yields an empty list. A message
    /// with only Message set to x gives level None, text x and a null member.
    /// </summary>
    private static List<ValidationMessage> DeserializeValidationMessages(ref Utf8JsonReader reader,
        DeserializationState state)
    {
        var messages = new List<ValidationMessage>();
        do
        {
            reader.EnsureRead(state);

            if (reader.TokenType == JsonTokenType.StartObject)
            {
                var level = ValidationLevel.None;
                string? message = null;
                string? member = null;

                reader.EnsureRead(state);
                while (reader.TokenType != JsonTokenType.EndObject)
                {
                    var propertyName = reader.GetString();

                    reader.EnsureRead(state);
                    switch (propertyName)
                    {
                        case "Level":
                            level = reader.GetEnum<ValidationLevel>();
                            break;
                        case "Message":
                            message = reader.GetString();
                            break;
                        case "Member":
                            member = reader.GetString();
                            break;
                    }
                    reader.EnsureRead(state);
                }

                messages.Add(new ValidationMessage(level, message, member));
            }
        } while (reader.TokenType != JsonTokenType.EndArray);


        return messages;
    }
}
