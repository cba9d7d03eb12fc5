/*
 * Turns a query expression into JSON request content, using the expression converter with the type
 * mapping.
 */
using System.Buffers;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using Evvovio.Data.TypeMapping;

namespace Evvovio.Data.Remote.Json;

public static class JsonSerializerExtensions
{
    /// <summary>
    /// Serializes a query expression into a JSON request body.
    /// </summary>
    public static async Task<HttpContent> CreateExpressionHttpContentAsync(this IJsonSerializer jsonSerializer, Expression expression, ITypeMapping typeMapping)
    {
        var buffer = new ArrayBufferWriter<byte>();
        await jsonSerializer.SerializeAsync(expression, buffer, new JsonOptions { SerializationConverters = { new ExpressionSerializer(typeMapping) } }).ConfigureAwait(false);

        // The content wraps the buffer's written bytes and is marked as application/json.
        var content = new ReadOnlyMemoryContent(buffer.WrittenMemory);
        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
        return content;
    }
}
