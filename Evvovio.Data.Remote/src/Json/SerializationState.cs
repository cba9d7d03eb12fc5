using Evvovio.Core;
using System.Text.Json;

namespace Evvovio.Data.Remote.Json;

/// <summary>
/// Holds the writer and the options of one serialization run, along with the reference table that
/// gives each object written in full its "$Id", so later occurrences are written as "$Ref".
/// </summary>
public sealed class SerializationState
{
    /// <summary>
    /// Compared by reference: entities compare equal by id, and new entities all share the id 0.
    /// </summary>
    private readonly Dictionary<object, int> references = new(ReferenceEqualityComparer.Instance);

    public SerializationState(Utf8JsonWriter writer, JsonOptions? options = null)
    {
        ArgumentGuard.ThrowIfNull(writer, nameof(writer));

        Writer = writer;
        Options = options ?? new JsonOptions();
    }

    public Utf8JsonWriter Writer { get; }

    public JsonOptions Options { get; }

    /// <summary>
    /// Returns true with a new id (starting at 1) the first time an object is seen, and false with
    /// the id given earlier afterwards.
    /// </summary>
    public bool AddReference(object item, out int id)
    {
        if (references.TryGetValue(item, out id))
        {
            return false;
        }

        id = references.Count + 1;
        references.Add(item, id);
        return true;
    }
}
