/*
 * Supplies the test entity and a hand-written JSON serializer for it. TestItem keeps its state in
 * private fields, raises PropertyChanged from every setter, and holds Kinder in an observable
 * collection. TestJsonSerializer writes each TestItem in full once, with an id and type name, and
 * writes later visits as references. It registers ReadItem under the type name TestItem so the
 * base class hands such objects to it when reading.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Evvovio.Data.Remote.Json;

namespace Evvovio.Data.Remote.Tests;

public interface ITestItem
{
    int Id { get; set; }

    string Name { get; set; }

    int Nummer { get; set; }

    DateTime Datum { get; set; }

    ITestItem Parent { get; set; }

    ICollection<ITestItem> Kinder { get; }
}

/// <summary>
/// A small entity shaped like the generated ones: private fields, change notification.
/// </summary>
public class TestItem : ITestItem, INotifyPropertyChanged
{
    private int id;
    private string name;
    private int nummer;
    private DateTime datum;
    private ITestItem parent;
    private readonly ObservableCollection<ITestItem> kinder = new();

    public event PropertyChangedEventHandler PropertyChanged;

    public int Id { get => id; set => Set(ref id, value); }

    public string Name { get => name; set => Set(ref name, value); }

    public int Nummer { get => nummer; set => Set(ref nummer, value); }

    public DateTime Datum { get => datum; set => Set(ref datum, value); }

    public ITestItem Parent { get => parent; set => Set(ref parent, value); }

    public ICollection<ITestItem> Kinder => kinder;

    /// <summary>
    /// PropertyChanged is raised on every set, even when the value does not change, because there
    /// is no equality check.
    /// </summary>
    private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

/// <summary>
/// Plays the part of the generated serializer for <see cref="TestItem"/>.
/// </summary>
public class TestJsonSerializer : JsonSerializerBase
{
    public TestJsonSerializer()
    {
        DeserializationByType["TestItem"] = ReadItem;
    }

    protected override void SerializeEntity(SerializationState state, object value)
    {
        if (value is not TestItem item)
        {
            // Anything that is not a TestItem is written by System.Text.Json, without reference
            // tracking.
            JsonSerializer.Serialize(state.Writer, value);
            return;
        }

        var writer = state.Writer;
        writer.WriteStartObject();
        // AddReference returns true the first time an object is seen and gives it a new id. On a
        // repeat visit the earlier id is written under JsonRef instead of the object.
        if (state.AddReference(item, out var id))
        {
            writer.WriteNumber(JsonId, id);
            writer.WriteString(JsonType, "TestItem");
            writer.WriteNumber("Id", item.Id);
            writer.WriteString("Name", item.Name);
            writer.WriteNumber("Nummer", item.Nummer);
            writer.WritePropertyName("Parent");
            Serialize(state, item.Parent);
            writer.WritePropertyName("Kinder");
            SerializeEntityCollection(state, item.Kinder);
        }
        else
        {
            writer.WriteNumber(JsonRef, id);
        }

        writer.WriteEndObject();
    }

    protected override void SerializeEntityCollection(SerializationState state, object value)
    {
        state.Writer.WriteStartArray();
        foreach (var item in (IEnumerable<object>)value)
        {
            SerializeEntity(state, item);
        }

        state.Writer.WriteEndArray();
    }

    /// <summary>
    /// The new item is registered under id before its properties are read, so a reference back to
    /// it from Parent or Kinder resolves to this same instance.
    /// </summary>
    private object ReadItem(ref Utf8JsonReader reader, int id, DeserializationState state)
    {
        var result = new TestItem();
        state.SetReference(id, result);
        reader.EnsureRead(state);
        // Each pass reads a property name, moves onto its value, stores it and moves past it; the
        // loop ends on the object's closing brace.
        while (reader.TokenType != JsonTokenType.EndObject)
        {
            var propertyName = reader.GetString();
            reader.EnsureRead(state);
            switch (propertyName)
            {
                case "Id": result.Id = reader.GetInt32(); break;
                case "Name": result.Name = reader.GetString(); break;
                case "Nummer": result.Nummer = reader.GetInt32(); break;
                case "Parent": result.Parent = (ITestItem)DeserializeEntity(ref reader, state); break;
                // The collection is read in full before its items are added one by one to Kinder.
                case "Kinder": DeserializeEntityCollection<ITestItem>(ref reader, state).ToList().ForEach(result.Kinder.Add); break;
            }

            reader.EnsureRead(state);
        }

        return result;
    }
}
