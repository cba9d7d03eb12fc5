/*
 * Reads a request body holding a serialized LINQ expression and rebuilds it with an
 * ExpressionDeserializer that gets the type mapping and data context. The body is buffered in
 * memory first, an empty body yields null, and at verbose log level the raw text is logged before
 * parsing.
 */
using Evvovio.Core.Extensions;
using Evvovio.Core.Logging;
using Evvovio.Data.Remote.Json;
using Evvovio.Data.TypeMapping;
using Microsoft.AspNetCore.Http;
using Serilog;
using Serilog.Events;
using System;
using System.IO;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Evvovio.Data.Remote.AspNetCore
{
    internal static class HttpRequestExtensions
    {
        private static readonly Serilog.ILogger Log = Serilog.Log.Logger.ForCurrentClass();

        public static async Task<Expression> GetExpression(this HttpRequest request, IJsonSerializer jsonSerializer, ITypeMapping typeMapping, IDataContext dataContext)
        {
            // Only the starting capacity is limited: a ContentLength of 250 gives 250 bytes, while
            // 50000 or a missing length gives 10000, and larger bodies still arrive in full as the
            // stream grows; the cap also keeps the value within int range for the cast.
            var bufferStream = new MemoryStream((int)Math.Min(request.ContentLength ?? 10000, 10000));
            try
            {
                // The copy is done without a cancellation token.
                await request.Body.CopyToAsync(bufferStream).ConfigureAwait(false);
                bufferStream.Position = 0;

                // Return null if body is empty
                if (bufferStream.Length == 0)
                {
                    return null;
                }

                if (Log.IsEnabled(LogEventLevel.Verbose))
                {
                    // Reading the text moves the position, so the stream is rewound afterwards for
                    // the deserializer.
                    var text = await bufferStream.ReadAsStringAsync().ConfigureAwait(false);
                    Log.Verbose("Received expression: {Expression}", text);
                    bufferStream.Position = 0;
                }

                var expressionDeserializer = new ExpressionDeserializer(typeMapping, dataContext);
                return jsonSerializer.Deserialize<Expression>(bufferStream, new JsonOptions()
                {
                    DeserializationConverters =
                    {
                        expressionDeserializer
                    }
                });
            }
            finally
            {
                bufferStream?.Dispose();
            }
        }
    }
}
