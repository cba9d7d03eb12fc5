/*
 * Holds the converter lists for writing and for reading JSON plus the writer options; both lists
 * start empty and are filled in place.
 */
using System.Text.Json;

namespace Evvovio.Data.Remote.Json;

public class JsonOptions
{
    public IList<JsonSerializationConverter>   SerializationConverters   { get; } = new List<JsonSerializationConverter>();
    public IList<JsonDeserializationConverter> DeserializationConverters { get; } = new List<JsonDeserializationConverter>();
    public JsonWriterOptions                   WriterOptions             { get; set; }
}
