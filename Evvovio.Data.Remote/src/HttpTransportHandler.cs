/*
 * Carries the remote data layer's reads and writes over HTTP, with every URI relative to
 * serverRoute, so the HttpClient needs a base address. Queries post a serialized expression to
 * "{route}/query?type=...", commits post serialized CommitData to "{route}/commit", and lazy loads
 * send a GET whose values go in the query string. Each response body is turned into objects by the
 * injected JSON serializer, while typeMapping is used only when expressions are serialized. Each
 * method maps transport and server failures to its own exception types, as noted below.
 */
namespace Evvovio.Data.Remote
{
    using System;
    using System.Buffers;
    using System.Linq.Expressions;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;
    using Evvovio.Core;
    using Evvovio.Core.Extensions;
    using Evvovio.Core.Localization;
    using Evvovio.Core.Logging;
    using Evvovio.Data.Remote.Json;
    using Evvovio.Data.TypeMapping;
    using Serilog;

    /// <summary>
    /// A crud handler that uses HTTP to communicate with an Evvovio web project.
    /// </summary>
    /// <inheritdoc />
    public sealed class HttpTransportHandler : IRemoteCrudHandler
    {
        /// <summary>
        /// The localizer instance.
        /// </summary>
        private static readonly ILocalizationService Localizer = Data.Remote.Localizer.Instance;

        /// <summary>
        /// The log.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();

        /// <summary>
        /// The HTTP client.
        /// </summary>
        private readonly HttpClient httpClient;

        /// <summary>
        /// The type mapping.
        /// </summary>
        private readonly ITypeMapping typeMapping;

        /// <summary>
        /// The server route for querying data.
        /// </summary>
        private readonly string serverRoute;

        /// <summary>
        /// The JSON serializer.
        /// </summary>
        private readonly IJsonSerializer jsonSerializer;

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpTransportHandler" /> class.
        /// </summary>
        /// <param name="httpClient">The HTTP client.</param>
        /// <param name="jsonSerializer">The JSON serializer.</param>
        /// <param name="typeMapping">The type mapping.</param>
        /// <param name="serverRoute">The server route.</param>
        public HttpTransportHandler(HttpClient httpClient, IJsonSerializer jsonSerializer, ITypeMapping typeMapping, string serverRoute = null)
        {
            this.httpClient = httpClient;
            this.typeMapping = typeMapping;
            // With no route given, URIs start with "crud", for example "crud/commit".
            this.serverRoute = serverRoute ?? "crud";
            this.jsonSerializer = jsonSerializer;
        }

        /// <inheritdoc />
        public async Task<object> QueryAsync(Expression expression, string baseQueryType, Type resultType, CancellationToken cancellationToken)
        {
            ArgumentGuard.ThrowIfNull(expression, nameof(expression));
            ArgumentGuard.ThrowIfNullOrEmpty(baseQueryType, nameof(baseQueryType));
            ArgumentGuard.ThrowIfNull(resultType, nameof(resultType));

            // The content is created before the try block, so serialization failures reach the
            // caller unwrapped rather than as DataQueryException.
            using var expressionContent = await this.jsonSerializer.CreateExpressionHttpContentAsync(expression, this.typeMapping).ConfigureAwait(false);
            try
            {
                // With route "crud" and baseQueryType "Order", this posts to
                // "crud/query?type=Order".
                using var response = await this.httpClient.PostAsync(new Uri(this.serverRoute + "/query?type=" + baseQueryType, UriKind.Relative), expressionContent, cancellationToken).ConfigureAwait(false);
                response.EnsureSuccessStatusCodeAndReadError();

                // The body is read as a string only when verbose logging is on, so the normal path
                // goes straight to stream deserialization.
                if (Log.IsEnabled(Serilog.Events.LogEventLevel.Verbose))
                {
                    var json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                    Log.Verbose("Query result: {resonse}", json);
                }

                await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
                return this.jsonSerializer.Deserialize(stream, resultType);
            }
            catch (HttpRequestException hre)
            {
                Log.Error(hre, "Error while querying data from the server.");
                // Only HttpRequestException is wrapped; deserialization errors propagate as
                // thrown.
                throw new DataQueryException(hre);
            }
        }

        /// <inheritdoc />
        public async Task<CommitResult> CommitDataAsync(CommitData commitData, CancellationToken cancellationToken)
        {
            // The two converters control how CommitData and any expressions inside it are written
            // to the in-memory buffer that becomes the request body.
            var buffer = new ArrayBufferWriter<byte>();
            await this.jsonSerializer.SerializeAsync(
                commitData,
                buffer,
                new JsonOptions
                {
                    SerializationConverters =
                    {
                        new CommitDataSerializer(),
                        new ExpressionSerializer(this.typeMapping)
                    }
                }).ConfigureAwait(false);

            using var commitDataContent = new ReadOnlyMemoryContent(buffer.WrittenMemory);
            commitDataContent.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
            // The POST happens before the try block, so exceptions raised while sending are
            // neither logged nor wrapped here.
            using var response = await this.httpClient.PostAsync(new Uri(this.serverRoute + "/commit", UriKind.Relative), commitDataContent, cancellationToken).ConfigureAwait(false);
            try
            {
                // A 403 is checked before deserializing, and its body text becomes the exception
                // message; other statuses go on to deserialization.
                if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    throw new DataSecurityException(await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false));
                }

                await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
                // CommitResultDeserializer is registered so the server's result JSON is read into
                // a CommitResult.
                var commitResult = this.jsonSerializer.Deserialize<CommitResult>(stream, new JsonOptions { DeserializationConverters = { new CommitResultDeserializer() } });
                if (commitResult == null)
                {
                    throw new DataSaveException(Localizer.Localize("Result from server was null."));
                }

                // Only the concurrency flag throws here; GeneralError and ValidationErrors
                // otherwise reach the caller inside the returned result.
                if (commitResult.IsConcurrencyError)
                {
                    throw new DataSaveConcurrencyException(commitResult.GeneralError);
                }

                return commitResult;
            }
            catch (DataException ex)
            {
                // Exceptions that are DataException instances are logged and rethrown unchanged,
                // which keeps the security, null-result and concurrency exceptions raised above
                // from being wrapped.
                Log.Error(ex, "Error while commiting data on server.");
                throw;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while commiting data on server.");
                // Any other failure, such as malformed JSON, is logged and wrapped in
                // DataSaveException.
                throw new DataSaveException(ex);
            }
        }

        /// <inheritdoc />
        public async Task<T> LazyLoadAsync<T>(string ownerType, string path, object ownerId, object id)
            where T : class
        {
            // With route "crud", ownerType "Order", path "Lines", ownerId 5 and id 7, this
            // requests "crud/query/LazyLoad?ownerType=Order&path=Lines&ownerId=5&id=7"; this call
            // takes no cancellation token.
            using var response = await this.httpClient.GetAsync(new Uri($"{this.serverRoute}/query/LazyLoad?ownerType={ownerType}&path={path}&ownerId={ownerId}&id={id}", UriKind.Relative)).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeAndReadError();

            await using var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            // Because T is a class, a null deserialization result is returned as null.
            return (T)this.jsonSerializer.Deserialize(stream, typeof(T))!;
        }
    }
}
