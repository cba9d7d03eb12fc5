/*
 * Reads a CommitData object field by field from a Utf8JsonReader. Each reader method is entered on
 * a StartObject or StartArray token and leaves on the matching end token. Values are read through
 * the base callback with an expected type where the type is known. Entity types come from the
 * operation's TypeName. Property paths are turned into PropertyInfo chains by ResolvePath, and
 * those chains give the types of later values, so fields are read in the order they appear.
 */
using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Data.TypeMapping;
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;

namespace Evvovio.Data.Remote.Json;

/// <summary>
/// Reads the object that CommitDataSerializer writes. Type names are resolved through the type
/// mapping, ids and values are typed by their properties, and the property paths are resolved into
/// the PropertyInfo chains the commit applies.
/// </summary>
public class CommitDataDeserializer : JsonDeserializationConverter
{
    /// <summary>
    /// Resolves type names to concrete classes and maps interfaces met inside property paths to
    /// their classes.
    /// </summary>
    private readonly ITypeMapping typeMapping;

    public CommitDataDeserializer(ITypeMapping typeMapping)
    {
        ArgumentGuard.ThrowIfNull(typeMapping, nameof(typeMapping));

        this.typeMapping = typeMapping;
    }

    public override Type HandledType => typeof(CommitData);

    /// <summary>
    /// The reader starts on StartObject. In each pass it stands on a property name, moves to the
    /// value, reads it, then steps to the next name or to EndObject.
    /// </summary>
    public override object? Deserialize(ref Utf8JsonReader reader, DeserializationState state, DeserializationCallback baseCallback)
    {
        var result = new CommitData();

        reader.EnsureRead(state);
        while (reader.TokenType != JsonTokenType.EndObject)
        {
            var propertyName = reader.GetString();
            reader.EnsureRead(state);

            switch (propertyName)
            {
                case "WriteBack":
                    result.WriteBack = reader.GetBoolean();
                    break;
                case "InsertOperations":
                    ReadArray(ref reader, state, (ref Utf8JsonReader r) =>
                        result.InsertOperations.Add(new CommitInsertOperation { Value = baseCallback(ref r, state) }));
                    break;
                case "UpdateOperations":
                    ReadArray(ref reader, state, (ref Utf8JsonReader r) =>
                        result.UpdateOperations.Add(ReadUpdateOperation(ref r, state, baseCallback)));
                    break;
                case "DeleteOperations":
                    ReadArray(ref reader, state, (ref Utf8JsonReader r) =>
                        result.DeleteOperations.Add(ReadDeleteOperation(ref r, state, baseCallback)));
                    break;
            }

            reader.EnsureRead(state);
        }

        return result;
    }

    /// <summary>
    /// The lambdas cannot capture the ref reader, so the reader is handed to each item as a ref
    /// parameter.
    /// </summary>
    private delegate void ReadItem(ref Utf8JsonReader reader);

    /// <summary>
    /// The reader enters on StartArray and leaves on EndArray; each item is read where it starts.
    /// </summary>
    private static void ReadArray(ref Utf8JsonReader reader, DeserializationState state, ReadItem readItem)
    {
        // Moves from StartArray to the first item, or straight to EndArray when the array is
        // empty.
        reader.EnsureRead(state);
        while (reader.TokenType != JsonTokenType.EndArray)
        {
            readItem(ref reader);
            reader.EnsureRead(state);
        }
    }

    private CommitUpdateOperation ReadUpdateOperation(ref Utf8JsonReader reader, DeserializationState state, DeserializationCallback baseCallback)
    {
        var operation = new CommitUpdateOperation();
        // Stays null until TypeName has been read. ObjectId, UpdateValues and UpdateCollections
        // use it, so TypeName has to come before them in the JSON.
        Type? type = null;

        reader.EnsureRead(state);
        while (reader.TokenType != JsonTokenType.EndObject)
        {
            var propertyName = reader.GetString();
            reader.EnsureRead(state);

            switch (propertyName)
            {
                case "TypeName":
                    operation.TypeName = reader.GetString();
                    // The update's type name is resolved to the concrete class, so ids and
                    // property paths resolve against real properties.
                    type = typeMapping.GetConcreteType(operation.TypeName!);
                    break;
                case "ObjectId":
                    // If ObjectId comes before TypeName, type is still null and the id is read
                    // untyped.
                    operation.ObjectId = ReadId(ref reader, state, baseCallback, type);
                    break;
                case "UpdateValues":
                    ReadArray(ref reader, state, (ref Utf8JsonReader r) =>
                        operation.UpdateValues.Add(ReadUpdateValue(ref r, state, baseCallback, type!)));
                    break;
                case "UpdateCollections":
                    ReadArray(ref reader, state, (ref Utf8JsonReader r) =>
                        operation.UpdateCollections.Add(ReadCollectionUpdate(ref r, state, baseCallback, type!)));
                    break;
            }

            reader.EnsureRead(state);
        }

        return operation;
    }

    private CommitUpdateValue ReadUpdateValue(ref Utf8JsonReader reader, DeserializationState state, DeserializationCallback baseCallback, Type type)
    {
        var updateValue = new CommitUpdateValue();

        reader.EnsureRead(state);
        while (reader.TokenType != JsonTokenType.EndObject)
        {
            var propertyName = reader.GetString();
            reader.EnsureRead(state);

            switch (propertyName)
            {
                case "PropertyPath":
                    updateValue.PropertyPath = reader.GetString();
                    // AddRange forces the lazy ResolvePath. Value reads the type of the last
                    // property, so PropertyPath has to come first. For example, "Address.City"
                    // gives [Address, City], and Value is read as City's type.
                    updateValue.Properties.AddRange(ResolvePath(type, updateValue.PropertyPath!));
                    break;
                case "Value":
                    updateValue.Value = baseCallback(ref reader, state, updateValue.Properties[^1].PropertyType);
                    break;
            }

            reader.EnsureRead(state);
        }

        return updateValue;
    }

    private CommitCollectionUpdate ReadCollectionUpdate(ref Utf8JsonReader reader, DeserializationState state, DeserializationCallback baseCallback, Type type)
    {
        var collectionUpdate = new CommitCollectionUpdate();
        Type? idSetType = null;

        reader.EnsureRead(state);
        while (reader.TokenType != JsonTokenType.EndObject)
        {
            var propertyName = reader.GetString();
            reader.EnsureRead(state);

            switch (propertyName)
            {
                case "PropertyPath":
                    collectionUpdate.PropertyPath = reader.GetString();
                    collectionUpdate.Properties.AddRange(ResolvePath(type, collectionUpdate.PropertyPath!));
                    // Takes the item type from the collection's first generic argument. For
                    // example, ICollection<Order> gives Order; if Order's id is a Guid, the id
                    // sets are read as ISet<Guid>.
                    var itemType = collectionUpdate.Properties[^1].PropertyType.GetGenericArguments()[0];
                    idSetType = typeof(ISet<>).MakeGenericType(IdAccess.GetIdProperty(itemType)!.PropertyType);
                    break;
                case "IsCleared":
                    collectionUpdate.IsCleared = reader.GetBoolean();
                    break;
                case "AddedObjects":
                    // Added objects are read as whole objects rather than ids, so no id type is
                    // needed.
                    collectionUpdate.AddedObjects = ReadSet(ref reader, state, baseCallback, typeof(ISet<object>));
                    break;
                case "AddedIds":
                    // AddedIds and RemovedIds rely on PropertyPath having been read first to set
                    // idSetType.
                    collectionUpdate.AddedIds = ReadSet(ref reader, state, baseCallback, idSetType!);
                    break;
                case "RemovedIds":
                    collectionUpdate.RemovedIds = ReadSet(ref reader, state, baseCallback, idSetType!);
                    break;
            }

            reader.EnsureRead(state);
        }

        return collectionUpdate;
    }

    private CommitDeleteOperation ReadDeleteOperation(ref Utf8JsonReader reader, DeserializationState state, DeserializationCallback baseCallback)
    {
        var operation = new CommitDeleteOperation();
        Type? type = null;

        reader.EnsureRead(state);
        while (reader.TokenType != JsonTokenType.EndObject)
        {
            var propertyName = reader.GetString();
            reader.EnsureRead(state);

            switch (propertyName)
            {
                case "TypeName":
                    operation.TypeName = reader.GetString();
                    // A delete may have no TypeName; type then stays null and the ObjectId is read
                    // untyped.
                    type = operation.TypeName == null ? null : typeMapping.GetConcreteType(operation.TypeName);
                    break;
                case "ObjectId":
                    operation.ObjectId = ReadId(ref reader, state, baseCallback, type);
                    break;
                case "Expression":
                    // A delete can carry an expression, read by the base callback as a
                    // System.Linq.Expressions.Expression.
                    operation.Expression = (Expression?)baseCallback(ref reader, state, typeof(Expression));
                    break;
            }

            reader.EnsureRead(state);
        }

        return operation;
    }

    private static object? ReadId(ref Utf8JsonReader reader, DeserializationState state, DeserializationCallback baseCallback, Type? type)
        => baseCallback(ref reader, state, type == null ? null : IdAccess.GetIdProperty(type)?.PropertyType);

    private static ISet<object> ReadSet(ref Utf8JsonReader reader, DeserializationState state, DeserializationCallback baseCallback, Type setType)
        => new HashSet<object>(((IEnumerable?)baseCallback(ref reader, state, setType))?.Cast<object>() ?? Enumerable.Empty<object>());

    /// <summary>
    /// Resolves "A.B.C" into the properties from the entity type down to the last one; an interface
    /// met on the way is looked up on its mapped class.
    /// </summary>
    private IEnumerable<PropertyInfo> ResolvePath(Type type, string propertyPath)
    {
        // Each segment moves one level down. For example, "A.B" first finds A on the entity type,
        // then B on A's property type.
        foreach (var name in propertyPath.Split('.'))
        {
            // An interface type is replaced by its mapped class before the lookup, so the property
            // is found on the class.
            if (type.IsInterface && typeMapping.IsMappedType(type))
            {
                type = typeMapping.GetConcreteType(type);
            }

            // An unknown segment throws at once rather than leaving a shorter chain.
            var property = type.GetProperty(name) ?? throw new InvalidOperationException($"Property '{name}' not found on type '{type.Name}'.");
            yield return property;
            type = property.PropertyType;
        }
    }
}
