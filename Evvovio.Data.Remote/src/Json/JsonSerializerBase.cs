using Evvovio.Core;
using Evvovio.Core.ComponentModel;
using Evvovio.Core.Extensions;
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Evvovio.Data.Remote.Json;

public abstract class JsonSerializerBase : IJsonSerializer
{
    protected static readonly JsonEncodedText JsonId = JsonEncodedText.Encode("$Id");
    protected static readonly JsonEncodedText JsonType = JsonEncodedText.Encode("$Type");
    protected static readonly JsonEncodedText JsonRef = JsonEncodedText.Encode("$Ref");

    #region Deserialization types

    private delegate object ReadAction(ref Utf8JsonReader reader);
    protected delegate object ComplexTypeReadAction(ref Utf8JsonReader reader, int id, DeserializationState state);

    private static readonly Dictionary<Type, ReadAction> BuildInDeserializers = new();
    private static readonly Dictionary<Type, Action<Utf8JsonWriter, object>> BuildInSerializers = new();

    private static void AddValueTypeHandler<T>(ReadAction readAction, Action<Utf8JsonWriter, object> writeAction)
        where T : struct
    {
        BuildInDeserializers.Add(typeof(T), readAction);
        // The nullable form shares the delegate so that lookups for T? hit the dictionary directly
        // and never need the Nullable<> unwrapping below.
        BuildInDeserializers.Add(typeof(T?), readAction);

        BuildInSerializers.Add(typeof(T), writeAction);
        BuildInSerializers.Add(typeof(T?), writeAction);
    }

    private static void AddClassTypeHandler<T>(ReadAction readAction, Action<Utf8JsonWriter, object> writeAction)
        where T : class
    {
        BuildInDeserializers.Add(typeof(T), readAction);

        BuildInSerializers.Add(typeof(T), writeAction);
    }

    private static bool TryGetBuildInSerializer(Type type, [NotNullWhen(true)] out Action<Utf8JsonWriter, object> serializer)
    {
        // Enums can't be precached (over all types). They must encoded as string.
        if (type.IsEnum)
        {
            // Enums are written by member name, not by number, so one lambda covers every enum
            // type without a per-type registration.
            serializer = (writer, value) => writer.WriteStringValue(value.ToString());
            return true;
        }

        // Precache it
        bool result = BuildInSerializers.TryGetValue(type, out serializer);
        // Nullable enums are not in the dictionary. A boxed non-null Nullable<TEnum> boxes as the
        // enum itself, so ToString still yields the member name.
        if (!result && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
        {
            // Nullable enum
            Type itemType = type.GetGenericArguments()[0];
            if (itemType.IsEnum)
            {
                serializer = (writer, value) => writer.WriteStringValue(value.ToString());
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// This mirrors TryGetBuildInSerializer. Enums are read from their string name, and the
    /// nullable case resolves against the underlying enum type.
    /// </summary>
    private static bool TryGetBuildInDeserializer(Type type, [NotNullWhen(true)] out ReadAction deserializer)
    {
        if (type.IsEnum)
        {
            // Enums can't be precached (over all types). They must encoded as string.
            deserializer = (ref Utf8JsonReader reader) => reader.GetEnum(type);
            return true;
        }

        // Precache it
        bool result = BuildInDeserializers.TryGetValue(type, out deserializer);
        if (!result && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
        {
            // Nullable enum
            Type itemType = type.GetGenericArguments()[0];
            if (itemType.IsEnum)
            {
                // The nullable case parses against the underlying enum type, because GetEnum
                // cannot target Nullable<TEnum>.
                deserializer = (ref Utf8JsonReader reader) => reader.GetEnum(itemType);
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// These are filled by subclasses. DeserializationByType is keyed by the simple type name
    /// written in "$Type", so two types with the same Name would share one entry.
    /// </summary>
    protected Dictionary<Type, Action<JsonSerializerBase, SerializationState, object>> SerializationByType { get; } = new();
    protected Dictionary<string, ComplexTypeReadAction> DeserializationByType { get; } = new();

    #endregion Deserialization types

    #region Init

    /// <summary>
    /// The built-in tables are filled once per process. Add throws on a duplicate key, so each type
    /// may be registered only once.
    /// </summary>
    static JsonSerializerBase()
    {
        #region Build-in deserializers definition

        AddValueTypeHandler<int>((ref Utf8JsonReader reader) => reader.GetInt32(), (writer, value) => writer.WriteNumberValue((int)value));
        AddValueTypeHandler<long>((ref Utf8JsonReader reader) => reader.GetInt64(), (writer, value) => writer.WriteNumberValue((long)value));
        AddValueTypeHandler<short>((ref Utf8JsonReader reader) => reader.GetInt16(), (writer, value) => writer.WriteNumberValue((short)value));
        AddValueTypeHandler<byte>((ref Utf8JsonReader reader) => reader.GetByte(), (writer, value) => writer.WriteNumberValue((byte)value));
        AddValueTypeHandler<char>((ref Utf8JsonReader reader) => (char)reader.GetUInt16(), (writer, value) => writer.WriteNumberValue((char)value));

        AddValueTypeHandler<uint>((ref Utf8JsonReader reader) => reader.GetUInt32(), (writer, value) => writer.WriteNumberValue((uint)value));
        AddValueTypeHandler<ulong>((ref Utf8JsonReader reader) => reader.GetUInt64(), (writer, value) => writer.WriteNumberValue((ulong)value));
        AddValueTypeHandler<ushort>((ref Utf8JsonReader reader) => reader.GetUInt16(), (writer, value) => writer.WriteNumberValue((ushort)value));

        AddValueTypeHandler<float>((ref Utf8JsonReader reader) => reader.GetSingle(), (writer, value) => writer.WriteNumberValue((float)value));
        AddValueTypeHandler<double>((ref Utf8JsonReader reader) => reader.GetDouble(), (writer, value) => writer.WriteNumberValue((double)value));
        AddValueTypeHandler<decimal>((ref Utf8JsonReader reader) => reader.GetDecimal(), (writer, value) => writer.WriteNumberValue((decimal)value));

        AddValueTypeHandler<Guid>((ref Utf8JsonReader reader) => reader.GetGuid(), (writer, value) => writer.WriteStringValue(value.ToString()));
        // DateTimeOffset and TimeSpan are written as tick counts.
        AddValueTypeHandler<DateTimeOffset>((ref Utf8JsonReader reader) => reader.TokenType == JsonTokenType.Number ? new DateTimeOffset(reader.GetInt64(), TimeSpan.Zero) : reader.GetDateTimeOffset(), (writer, value) => writer.WriteNumberValue(((DateTimeOffset)value).Ticks));
        AddValueTypeHandler<TimeSpan>((ref Utf8JsonReader reader) => reader.GetTimeSpan(), (writer, value) => writer.WriteNumberValue(((TimeSpan)value).Ticks));
        // A number token goes through GetDateTimeFromBinary, and any other token is parsed as a
        // date string.
        AddValueTypeHandler<DateTime>((ref Utf8JsonReader reader) => reader.TokenType == JsonTokenType.Number ? reader.GetDateTimeFromBinary() : reader.GetDateTime(), (writer, value) => writer.WriteNumberValue(((DateTime)value).Ticks));

        AddClassTypeHandler<string>((ref Utf8JsonReader reader) => reader.GetString(), (writer, value) => writer.WriteStringValue((string)value));
        // Byte arrays travel as Base64 strings rather than as number arrays.
        AddClassTypeHandler<byte[]>((ref Utf8JsonReader reader) => reader.GetBytesFromBase64(), (writer, value) => writer.WriteBase64StringValue((byte[])value));
        #endregion Build-in deserializers definition
    }

    #endregion Init

    #region Deserialization

    /// <summary>
    /// Deserialize this <paramref name="stream"/> to <typeparamref name="T"/> object.
    /// <para>If the stream contain a different type then this operation will fail.</para>
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    public T Deserialize<T>(Stream stream, JsonOptions? options = null)
    {
        ArgumentGuard.ThrowIfNull(stream);

        return (T)Deserialize(stream, typeof(T), options);
    }

    /// <summary>
    /// Deserialize this stream to a .NET object with specified type inside this stream.
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    public object? Deserialize(Stream stream, Type type, JsonOptions? options = null)
    {
        ArgumentGuard.ThrowIfNull(stream);
        ArgumentGuard.ThrowIfNull(type);

        // Optimization path for build in types
        if (BuildInDeserializers.TryGetValue(type, out ReadAction? buildInDeserializer))
        {
            // Built-in scalar types take a fast path without any of the "$Id"/"$Type" handling.
            // They are read by the same readers that read them as properties, because they are
            // written in the same form (dates and time spans as ticks).
            using MemoryStream valueStream = new();
            stream.CopyTo(valueStream);
            Utf8JsonReader valueReader = new(valueStream.ToArray());
            valueReader.Read();
            return valueReader.TokenType == JsonTokenType.Null ? null : buildInDeserializer(ref valueReader);
        }

        // Handle Entity types
        if (BasedOnAttribute.HasBaseType(type, out Type? baseType))
        {
            object? baseTypeObj = System.Text.Json.JsonSerializer.Deserialize(stream, baseType);
            return Activator.CreateInstance(type, baseTypeObj);
        }

        // Handle different enums
        if (type.IsEnum)
        {
            var text = stream.ReadAsString();
            // The top-level enum is a quoted JSON string, so the first and last characters are
            // dropped. For example "\"Open\"" (length 6) becomes Substring(1, 4) = "Open".
            return Enum.Parse(type, text.Substring(1, text.Length - 2));
        }

        // Handle 'raw' collections
        if (type.TryGetEnumerableItemType(out Type? itemType))
        {
            return DeserializeCollection(stream, itemType, options);
        }

        using DeserializationState state = new(stream, options);

        // Create reader
        Utf8JsonReader reader = state.CreateReader();

        // Handle Converters
        JsonDeserializationConverter? converter = state.JsonOptions.DeserializationConverters.FirstOrDefault(x => type.IsAssignableTo(x.HandledType));
        if (converter != null)
        {
            // The converter expects the reader to be already positioned on the first token.
            reader.EnsureRead(state);

            return converter.Deserialize(ref reader, state, DeserializeObject);
        }

        // Tuple types (type any)
        if (!type.IsInterface && !type.HasDefaultConstructor() && !type.IsGenericTypeOf(typeof(Nullable<>)))
        {
            // When it's a tuple or result type, then it will be an anonymous object.
            // It could also be a generic type containing a tuple type.
            return DeserializeTuple(ref reader, state, type);
        }

        // Value types
        if (type.IsValueType)
        {
            // We must reset the position in the stream otherwise the deserializer will begin one character to far.
            stream.Position = 0;

            return System.Text.Json.JsonSerializer.Deserialize(stream, type);
        }

        // Handle generic types
        reader.EnsureRead(state);
        return DeserializeEntity(ref reader, state);
    }

    #region Internal functions

    /// <summary>
    /// Deserialize a stream to a collection of entities (default interface or base class implementation).
    /// <para>Beware that the reader has already been asked to read a token!</para>
    /// </summary>
    protected IList<T>? DeserializeEntityCollection<T>(ref Utf8JsonReader reader, [NotNull] DeserializationState state, bool observable = true)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            return default;
        }

        // By default the result is observable, so UI bindings see the items. Callers that pass
        // false get a plain List.
        IList<T> result = observable ? new ObservableCollection<T>() : new List<T>();

        // Read array
        do
        {
            // Read next token
            reader.EnsureRead(state);

            // It's a complex type (i.e. an entity type)
            if (reader.TokenType == JsonTokenType.StartObject)
            {
                object obj = DeserializeEntity(ref reader, state);
                result.Add((T)obj);
            }
        }
        while (reader.TokenType != JsonTokenType.EndArray);

        return result;
    }

    protected IEnumerable? DeserializeObjectCollection(ref Utf8JsonReader reader, [NotNull] DeserializationState state, Type itemType, [NotNull] Type collectionType)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            return default;
        }

        // Arrays cannot grow, so items are first collected in a List<itemType> and copied into a
        // real array at the end.
        bool isArray = false;
        if (collectionType.IsArray)
        {
            isArray = true;
            collectionType = typeof(List<>).MakeGenericType(itemType);
        }
        else if (collectionType.IsInterface)
        {
            if (collectionType.GetGenericTypeDefinition() == typeof(ISet<>))
            {
                collectionType = typeof(HashSet<>).MakeGenericType(itemType);
            }
            else
            {
                collectionType = typeof(List<>).MakeGenericType(itemType);
            }
        }

        IEnumerable result = (IEnumerable)Activator.CreateInstance(collectionType)!;
        // The Add method is found by reflection, so every concrete collection type used here must
        // expose exactly one public Add.
        MethodInfo addMethod = result.GetType().GetMethod("Add")!;
        int count = 0;

        // Read array
        do
        {
            // Read next token
            reader.EnsureRead(state);

            // This check handles an empty array "[]". Without it, the EndArray token would be
            // passed to DeserializeObject as an item.
            if (reader.TokenType == JsonTokenType.EndArray)
            {
                break;
            }

            object? obj = DeserializeObject(ref reader, state, itemType);
            addMethod.Invoke(result, new object[] { obj! });
            count++;
        }
        while (reader.TokenType != JsonTokenType.EndArray);

        // Count is taken during the read, so the array size is exact. For example, three items
        // give Array.CreateInstance(itemType, 3), filled at indices 0 to 2.
        if (isArray)
        {
            IList array = Array.CreateInstance(itemType, count);
            int index = 0;
            foreach (var obj in result)
            {
                array[index++] = obj;
            }

            result = array;
        }

        return result;
    }

    /// <summary>
    /// Deserialize a stream into a collection of <see cref="IGrouping{TKey, TItem}"/> items.
    /// </summary>
    protected IList<T>? DeserializeGroupings<T>(ref Utf8JsonReader reader, [NotNull] DeserializationState state)
    {
        List<T> result = new();
        Type[] types = typeof(T).GetGenericArguments();
        Type groupingType = typeof(Grouping<,>).MakeGenericType(types);

        // Read array
        do
        {
            // Read next token
            reader.EnsureRead(state);

            if (reader.TokenType == JsonTokenType.StartObject)
            {
                // This moves from StartObject onto the first property name, which the switch below
                // reads.
                reader.EnsureRead(state);

                object? key = null;
                IList? items = default;

                do
                {
                    switch (reader.GetString())
                    {
                        case nameof(IGrouping<string, int>.Key):
                            {
                                reader.EnsureRead(state);
                                key = DeserializeObject(ref reader, state, types[0])!;
                                break;
                            }
                        // The "Items" array only takes object tokens and reads them as entities,
                        // so the grouping items must be entities.
                        case "Items":
                            {
                                items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(types[1]))!;

                                reader.EnsureRead(state);

                                // Read result array!
                                do
                                {
                                    reader.EnsureRead(state);

                                    if (reader.TokenType == JsonTokenType.StartObject)
                                    {
                                        // Single item!
                                        items.Add(DeserializeEntity(ref reader, state)!);
                                    }
                                }
                                while (reader.TokenType != JsonTokenType.EndArray);

                                break;
                            }
                    }

                    // This advances from the end of the value just read onto the next property
                    // name or EndObject.
                    reader.EnsureRead(state);
                }
                while (reader.TokenType != JsonTokenType.EndObject);

                // Grouping<,> is built through its (key, items) constructor. A missing "Key" or
                // "Items" property passes null.
                result.Add((T)Activator.CreateInstance(groupingType, new object?[] { key, items })!);
            }
        }
        while (reader.TokenType != JsonTokenType.EndArray);

        return result;
    }

    /// <summary>
    /// This is an extension hook. Subclasses can replace a value (for example a proxy) before its
    /// runtime type is inspected in Serialize.
    /// </summary>
    protected virtual object? ConvertForSerialization(object? value)
        => value;

    /// <summary>
    /// Begin point to deserialize an object.
    /// <para>Internal use only. This function is exposed to allow full customization!</para>
    /// <para><see cref="DeserializationCallback"/></para>
    /// </summary>
    /// <exception cref="JsonException"></exception>
    protected object? DeserializeObject(ref Utf8JsonReader reader, [NotNull] DeserializationState state, Type? expectedType = null)
    {
        // A JSON null yields null for every expected type, before any type-specific reader runs.
        if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }

        // Without an expected type, the token kind alone decides the result. Numbers then always
        // become decimal and arrays become List<object>.
        if (expectedType != null)
        {
            #region Build in converters

            // Value types
            if (TryGetBuildInDeserializer(expectedType, out ReadAction? result))
            {
                return result(ref reader);
            }

            // Entity base types
            if (BasedOnAttribute.HasBaseType(expectedType, out Type? baseType) && TryGetBuildInDeserializer(baseType, out result))
            {
                // The base value is read with the built-in reader and wrapped through the
                // constructor that takes it.
                object? baseTypeObj = result(ref reader);
                return Activator.CreateInstance(expectedType, baseTypeObj);
            }

            // Collection types
            if (expectedType.TryGetEnumerableItemType(out Type? itemType))
            {
                return DeserializeObjectCollection(ref reader, state, itemType, expectedType);
            }

            #endregion Build in converters

            // Handle Converters
            JsonDeserializationConverter? converter = state.JsonOptions.DeserializationConverters.FirstOrDefault(x => expectedType.IsAssignableTo(x.HandledType));
            if (converter != null)
            {
                return converter.Deserialize(ref reader, state, DeserializeObject);
            }
        }

        // Handle the type based on the token type
        return reader.TokenType switch
        {
            JsonTokenType.StartObject => DeserializeEntity(ref reader, state),
            JsonTokenType.String => reader.GetString(),
            JsonTokenType.Number => reader.GetDecimal(),
            JsonTokenType.True => true,
            JsonTokenType.False => false,
            JsonTokenType.StartArray => DeserializeObjectCollection(ref reader, state, typeof(object), typeof(List<object>)),
            _ => throw new JsonException($"Unexpected token type '{reader.TokenType}'")
        };
    }

    /// <summary>
    /// Begin point to deserialize an entity.
    /// <para>Internal use only. This function is exposed to allow full customization!</para>
    /// <para>Beware that the reader has already been asked to read a token!</para>
    /// </summary>
    /// <remarks>
    /// The assumption is that the underlying stream is correct and contain no corruption.
    /// </remarks>
    /// <exception cref="JsonException"></exception>
    protected object? DeserializeEntity(ref Utf8JsonReader reader, [NotNull] DeserializationState state)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }

        // Used if we deserialize a object graph where one object references one or more objects.
        int id = 0;

        // Read object
        reader.EnsureRead(state);
        while (reader.TokenType != JsonTokenType.EndObject)
        {
            // Get the key.
            // This is always in one chunk, so we can pass true for isFinalBlock.
            string? propertyName = reader.GetString();

            // Read property value
            reader.EnsureRead(state);

            switch (propertyName)
            {
                #region Serializer meta properties

                #region Json Attributes

                case "$Id":
                    {
                        id = reader.GetInt32();
                        break;
                    }
                case "$Type":
                    {
                        string? type = reader.GetString();
                        if (DeserializationByType.TryGetValue(type!, out ComplexTypeReadAction? method))
                        {
                            // The type-specific reader takes over the rest of the object,
                            // including its EndObject handling.
                            return method(ref reader, id, state);
                        }

                        // First throws InvalidOperationException if neither the table nor any
                        // converter matches the "$Type" name.
                        JsonDeserializationConverter converter = state.JsonOptions.DeserializationConverters.First(x => x.HandledType.Name == type);

                        return converter.Deserialize(ref reader, state, DeserializeObject);
                    }

                // Reference propertyName
                case "$Ref":
                    {
                        int refId = reader.GetInt32();
                        // "$Ref" resolves an object recorded earlier in this state by its "$Id".
                        // The referenced object must appear earlier in the stream.
                        object? obj = state.GetReference(refId);

                        // This consumes the closing token of the reference object, so the caller
                        // continues after it.
                        reader.EnsureRead(state);

                        return obj;
                    }

                #endregion Json Attributes

                    #endregion Serializer meta properties
            }

            // To next token
            reader.EnsureRead(state);
        }

        // An object that closes without "$Type" or "$Ref" cannot be materialised, so it is an
        // error.
        throw new JsonException($"Unexpected token type '{reader.TokenType}'");
    }

    #endregion Internal functions

    #region Deserialize Tuple

    /// <summary>
    /// Deserialize a collection of tuple types using reflection but only an attempt to find a serialization extension method.
    /// </summary>
    private IList<T>? DeserializeTupleCollection<T>(ref Utf8JsonReader reader, [NotNull] DeserializationState state)
    {
        List<PropertyInfo> properties = typeof(T).GetProperties().ToList();
        // The argument array is reused for every item. This works because CreateInstance consumes
        // it before the next item overwrites it.
        object?[] ctorArgs = new object?[properties.Count];
        List<T> result = new();

        // Read array
        do
        {
            // Read next token
            reader.EnsureRead(state);

            // Non-object tokens (for example the closing EndArray) are skipped.
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                continue;
            }

            ReadTupleValues(ref reader, state, properties, ctorArgs);

            result.Add((T)Activator.CreateInstance(typeof(T), ctorArgs)!);
        }
        while (reader.TokenType != JsonTokenType.EndArray);

        return result;
    }

    /// <summary>
    /// Deserialize a tuple type using reflection but only an attempt to find a serialization extension method.
    /// </summary>
    /// <exception cref="JsonException"></exception>
    [return: MaybeNull]
    private object DeserializeTuple(ref Utf8JsonReader reader, DeserializationState state, Type type)
    {
        List<PropertyInfo> properties = type.GetProperties().ToList();
        object?[] values = new object?[properties.Count];

        // Read start object
        reader.EnsureRead(state);

        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException($"Expected token type '{JsonTokenType.StartObject}' but was '{reader.TokenType}'");
        }

        ReadTupleValues(ref reader, state, properties, values);

        return Activator.CreateInstance(type, values)!;
    }

    /// <summary>
    /// Values are matched by position, not by name. The nth JSON property goes to the nth entry of
    /// GetProperties, so the writer and reader must enumerate the properties in the same order.
    /// More JSON properties than type properties overflow the array.
    /// </summary>
    private void ReadTupleValues(ref Utf8JsonReader reader, DeserializationState state, List<PropertyInfo> properties, object?[] values)
    {
        // Read property name
        reader.EnsureRead(state);

        int index = 0;

        // Read object
        do
        {
            // Read property value.
            reader.EnsureRead(state);

            // Each value is typed by its property, so nested collections and built-ins use their
            // own readers.
            values[index] = DeserializeObject(ref reader, state, properties[index].PropertyType);

            // Read next token (could be property name or end object or array.
            reader.EnsureRead(state);

            index++;

            // Run until end of object!
        } while (reader.TokenType != JsonTokenType.EndObject);
    }

    #endregion Deserialize Tuple

    #region Deserialize collections

    /// <summary>
    /// Deserialize this stream to a collection of <paramref name="itemType"/> items.
    /// </summary>
    private IEnumerable DeserializeCollection(Stream stream, Type itemType, JsonOptions? options = null)
    {
        // The item type is only known at run time, so the generic overload is closed over it by
        // reflection.
        return (IEnumerable)DeserializeCollectionMethod.MakeGenericMethod(itemType).Invoke(this, new object?[] { stream, options })!;
    }

    /// <summary>
    /// Single requires exactly one generic, non-public instance DeserializeCollection whose first
    /// parameter is Stream, and it fails at type initialisation otherwise.
    /// </summary>
    private static readonly MethodInfo DeserializeCollectionMethod =
        typeof(JsonSerializerBase)
            .GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
            .Single(x => x.Name == nameof(DeserializeCollection) &&
            x.IsGenericMethod &&
            x.GetParameters()[0].ParameterType == typeof(Stream));

    /// <summary>
    /// Deserialize this stream to a collection of <typeparamref name="T"/> items.
    /// </summary>
    private IEnumerable<T> DeserializeCollection<T>(Stream stream, JsonOptions? options = null)
    {
        if (TryGetBuildInDeserializer(typeof(T), out _))
        {
            // Lists of built-in types are left entirely to System.Text.Json.
            return System.Text.Json.JsonSerializer.Deserialize<List<T>>(stream)!;
        }

        // Entity types
        if (BasedOnAttribute.HasBaseType(typeof(T), out Type? baseType))
        {
            List<T> list = new();

            Type listType = typeof(List<>).MakeGenericType(baseType);

            // Need a custom implementation...
#pragma warning disable CA1416 // Validate platform compatibility
            foreach (var item in (IEnumerable)System.Text.Json.JsonSerializer.Deserialize(stream, listType)!)
#pragma warning restore CA1416 // Validate platform compatibility
            {
                // Each base value is wrapped into T through the constructor that takes the base
                // value.
                list.Add((T)Activator.CreateInstance(typeof(T), item)!);
            }

            return list;
        }

        // Need a custom implementation...
        using DeserializationState state = new(stream, options);

        // Create reader
        Utf8JsonReader reader = state.CreateReader();

        reader.EnsureRead(state);

        // A collection must start with an array token. Anything else, including null, is rejected
        // here.
        if (reader.TokenType != JsonTokenType.StartArray)
        {
            throw new JsonException($"Expected token type '{JsonTokenType.StartArray}' but was '{reader.TokenType}'");
        }

        if (typeof(T).IsInterface)
        {
            // Interface based grouping collection
            if (typeof(T).IsGenericTypeOf(typeof(IGrouping<,>)))
            {
                return DeserializeGroupings<T>(ref reader, state)!;
            }

            return DeserializeEntityCollection<T>(ref reader, state, false)!;
        }
        else if (typeof(T).HasDefaultConstructor() || typeof(T) == typeof(string))
        {
            return DeserializeEntityCollection<T>(ref reader, state, false)!;
        }

        // WORKAROUND FOR SERIALIZATION IN SERVER SIDE
        //  Usually Deserialization always knows the type before commencing!
        // Cause: ex. Queryable query then the type become anonymous like Grouping, Tuples, etc.
        // NOTE: THIS IS NOT A BUG!
        return DeserializeTupleCollection<T>(ref reader, state)!;
    }

    #endregion Deserialize collections

    #endregion Deserialization

    #region Serialization

    private static readonly MethodInfo SerializeGroupingMethod =
        typeof(JsonSerializerBase).GetMethod(nameof(SerializeGrouping), BindingFlags.NonPublic | BindingFlags.Instance)!;

    private static readonly MethodInfo SerializeGroupingsMethod =
        typeof(JsonSerializerBase).GetMethod(nameof(SerializeGroupings), BindingFlags.NonPublic | BindingFlags.Instance)!;

    public async Task SerializeAsync(object? value, IBufferWriter<byte> buffer, JsonOptions? options = null)
    {
        ArgumentGuard.ThrowIfNull(buffer);

        // Without options, the default writer options apply (compact output, default encoder).
        Utf8JsonWriter writer = new(buffer, options?.WriterOptions ?? default);
        await using (writer.ConfigureAwait(false))
        {
            SerializationState state = new(writer, options);

            Serialize(state, value);
        }
    }

    public void Serialize(object? value, IBufferWriter<byte> buffer, JsonOptions? options = null)
    {
        ArgumentGuard.ThrowIfNull(buffer);

        using Utf8JsonWriter writer = new(buffer, options?.WriterOptions ?? default);

        SerializationState state = new(writer, options);
        Serialize(state, value);
    }

    protected void Serialize([NotNull] SerializationState state, object? value)
    {
        // Simply write 'null' to stream to
        if (value == null)
        {
            state.Writer.WriteNullValue();
            return;
        }

        // Let other frameworks have a chance to process value before serialize it
        value = ConvertForSerialization(value);

        // Find the type of the object we're going to serialize
        Type type = value.GetType();

        // Built-in and enum values are written as bare JSON values, before any converter is
        // consulted, so converters cannot override them.
        if (TryGetBuildInSerializer(type, out Action<Utf8JsonWriter, object>? serializer))
        {
            serializer(state.Writer, value);
            return;
        }

        // Leafy converters on type gets priority
        JsonSerializationConverter? converter = state.Options.SerializationConverters.FirstOrDefault(x => type.IsAssignableTo(x.HandledType));
        if (converter != null)
        {
            // Bubbles the serialize callback as parameter so we can override the value
            converter.Serialize(Serialize, state, value);
            return;
        }

        // Collection types
        if (type.TryGetEnumerableItemType(out Type? itemType))
        {
            SerializeCollection(state, value, itemType);
            return;
        }

        // Grouping type
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IGrouping<,>))
        {
            SerializeGroupingMethod.MakeGenericMethod(type.GetGenericArguments()).Invoke(this, new object[] { state, value });
            return;
        }

        // Result types support
        if (!type.HasDefaultConstructor())
        {
            // It could be a normal tuple or a tuple from a linq expression in which it's in the form of:
            // { new () }
            //
            // Or be a subclass of Result
            SerializeTuple(state, value);
            return;
        }

        SerializeEntity(state, value);
    }

    protected abstract void SerializeEntity([NotNull] SerializationState state, object? value);

    protected abstract void SerializeEntityCollection([NotNull] SerializationState state, object? value);

    #region Tuple serialization

    /// <summary>
    /// Write a collection of tuple types using reflection but only an attempt to find a serialization extension method.
    /// </summary>
    private void SerializeTupleCollection([NotNull] SerializationState state, IEnumerable? items)
    {
        if (items == null)
        {
            state.Writer.WriteNullValue();
            return;
        }

        state.Writer.WriteStartArray();

        // Property serializers are built from the first non-null item and reused, so every item is
        // assumed to share that runtime type.
        List<(PropertyInfo, Action<SerializationState, object>)>? properties = null;

        // Cache the item serializers
        foreach (object? item in items)
        {
            if (item == null)
            {
                state.Writer.WriteNullValue();
                continue;
            }

            // Only look for attributes the first time
            properties ??= GetTupleSerializers(item);

            // Write tuple
            SerializeTuple(state, item, properties);
        }

        state.Writer.WriteEndArray();
    }

    private void SerializeTuple(SerializationState state, object? item, IEnumerable<(PropertyInfo property, Action<SerializationState, object> serializer)>? properties = null)
    {
        if (item == null)
        {
            state.Writer.WriteNullValue();
            return;
        }

        state.Writer.WriteStartObject();

        // Get them over again for each item
        properties ??= GetTupleSerializers(item);

        // Invoke serializers
        foreach ((PropertyInfo property, Action<SerializationState, object> serializer) in properties)
        {
            state.Writer.WritePropertyName(property.Name);

            // Get value as object or else Expression will break
            object? value = property.GetValue(item);
            if (value == null)
            {
                state.Writer.WriteNullValue();
            }
            else
            {
                // Serialize property value
                serializer(state, value);
            }
        }

        state.Writer.WriteEndObject();
    }

    private List<(PropertyInfo, Action<SerializationState, object>)> GetTupleSerializers(object item)
    {
        PropertyInfo[] properties = item.GetType().GetProperties();
        List<(PropertyInfo, Action<SerializationState, object>)> result = new(properties.Length);

        foreach (PropertyInfo info in properties)
        {
            // Only exact built-in types are resolved here. Enums and everything else go through
            // the full Serialize path.
            if (BuildInSerializers.TryGetValue(info.PropertyType, out Action<Utf8JsonWriter, object>? serializer))
            {
                // Write build-in result
                result.Add((info, (s, v) => serializer(s.Writer, v)));
            }
            else
            {
                // Write as object!
                result.Add((info, Serialize));
            }
        }

        return result;
    }

    #endregion Tuple serialization

    #region Write collections

    /// <summary>
    /// This writes {"Key": ..., "Items": [...]}, the shape DeserializeGroupings reads.
    /// </summary>
    private void SerializeGrouping<TKey, TItem>([NotNull] SerializationState state, IGrouping<TKey, TItem> grouping)
    {
        Utf8JsonWriter writer = state.Writer;

        writer.WriteStartObject();

        // Key
        writer.WritePropertyName(nameof(IGrouping<string, int>.Key));
        Serialize(state, grouping.Key);

        // Values
        writer.WritePropertyName("Items");
        Serialize(state, grouping.AsEnumerable());

        writer.WriteEndObject();
    }

    private void SerializeGroupings<TKey, TItem>([NotNull] SerializationState state, IEnumerable<IGrouping<TKey, TItem>> groupings)
    {
        Utf8JsonWriter writer = state.Writer;

        writer.WriteStartArray();

        foreach (IGrouping<TKey, TItem> grouping in groupings)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(nameof(IGrouping<string, int>.Key));
            Serialize(state, grouping.Key);

            writer.WritePropertyName("Items");
            // The item type is passed explicitly here, because a runtime lookup on the sequence
            // could pick a different element type.
            SerializeCollection(state, grouping.AsEnumerable(), typeof(TItem));

            writer.WriteEndObject();
        }

        writer.WriteEndArray();
    }

    private void SerializeCollection(SerializationState state, object collection, Type itemType)
    {
        #region Build-in converters

        // Collections of built-in items are written by System.Text.Json as a whole. Enums would
        // then follow its default numeric form rather than the name form used here.
        if (TryGetBuildInSerializer(itemType, out _))
        {
            System.Text.Json.JsonSerializer.Serialize(state.Writer, collection);
            return;
        }

        if (itemType.IsGenericType && itemType.GetGenericTypeDefinition() == typeof(IGrouping<,>))
        {
            SerializeGroupingsMethod.MakeGenericMethod(itemType.GetGenericArguments()).Invoke(this, new object[] { state, collection });
            return;
        }

        #endregion Build-in converters

        // Entities under interfaces
        // Problem: If actual entity class is used for serialization, it cause recursion
        if (itemType.IsInterface)
        {
            // List<EntityInterface>, need to map it to 'itemType'
            SerializeEntityCollection(state, collection);
            return;
        }

        // Tuple collection support (also 'result' and grouping result collections)
        // NOTE: A tuple implements IEnumerable which cause this function to end up here instead of being handled like any other object!
        if (!itemType.HasDefaultConstructor() && itemType != typeof(string))
        {
            SerializeTupleCollection(state, (IEnumerable)collection);
            return;
        }

        // Write array
        if (itemType == typeof(object))
        {
            SerializeObjectCollection(state, (IEnumerable)collection);
            return;
        }

        // Derived types
        if (DeserializationByType.ContainsKey(itemType.Name))
        {
            SerializeEntityCollection(state, collection);
            return;
        }

        // Any remaining item type falls back to System.Text.Json without "$Id", "$Type" or "$Ref"
        // metadata.
        System.Text.Json.JsonSerializer.Serialize(state.Writer, collection);
    }

    private void SerializeObjectCollection(SerializationState state, IEnumerable items)
    {
        Utf8JsonWriter writer = state.Writer;

        writer.WriteStartArray();

        // Serialize items
        foreach (object item in items)
        {
            Serialize(state, item);
        }

        writer.WriteEndArray();
    }

    #endregion Write collections

    #endregion Serialization
}
