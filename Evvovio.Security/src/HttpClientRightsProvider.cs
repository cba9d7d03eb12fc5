/*
 * Fetches the current user's rights set from a web server and asks the server to invalidate
 * rights. Each public call blocks on an HTTP request run through Task.Run and throws on an
 * unsuccessful status. After a successful invalidation it raises RightsChanged with an empty set
 * of affected users. Responses are read case-insensitively, using a converter chosen by the
 * organizational unit id type given to the constructor, so only Guid, int and long ids work.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;

namespace Evvovio.Security;

/// <summary>
/// Retrieves security rights from a web server.
/// 
/// To calculate effective rights for a user, this implementation sends a request to an authenticated user rights method - 
/// see <see cref="GetRights"/>. Thus the user identity needs to be clarified through an authentication header (via custom or standard library).
/// </summary>
public class HttpClientRightsProvider : IRightsProvider
{
    private static readonly ILocalizationService Localizer = Security.Localizer.Instance;
    private readonly HttpClient httpClient;
    private readonly Type organizationalUnitIdType;

    public HttpClientRightsProvider(HttpClient httpClient, Type organizationalUnitIdType) {
        this.httpClient = httpClient;
        this.organizationalUnitIdType = organizationalUnitIdType;
    }

    public event EventHandler<RightsChangedEventArgs>? RightsChanged;

    public bool ProvidesReadRights => false;

    /// <summary>
    /// Blocks until the request finishes. Running it on the thread pool with ConfigureAwait(false)
    /// keeps the wait independent of the caller's synchronization context, and failures surface
    /// wrapped in an AggregateException from Result.
    /// </summary>
    public RightsSet? GetRights(object userId)
        => Task.Run(async () => {
               // The URI is relative, so the HttpClient needs a BaseAddress. userId is not sent,
               // so the server must tell the user from the request's authentication.
               var response = await httpClient.GetAsync(new Uri("security/userrights", UriKind.Relative))
                   .ConfigureAwait(false);
               response.EnsureSuccessStatusCodeAndReadError();
               var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
               var serializerOptions = GetSerializerOptions();
               return JsonSerializer.Deserialize<RightsSet>(stream, serializerOptions);
           })
           .Result;

    public void Invalidate() {
        Task.Run(async () => {
            var response = await httpClient.PostAsync(new Uri("security/InvalidateRights", UriKind.Relative), content: null).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeAndReadError();
        }).Wait();
        // Raised only after a successful post, since a failed status throws out of Wait first.
        RightsChanged?.Invoke(this, RightsChangedEventArgs.Empty);
    }

    public void Invalidate(object? userId) {
        Task.Run(async () => {
            // The userId argument is ignored; the request carries no id, so which rights are
            // invalidated is up to the server.
            var response = await httpClient.PostAsync(new Uri("security/InvalidateMyRights", UriKind.Relative), content: null).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeAndReadError();
        }).Wait();
        RightsChanged?.Invoke(this, RightsChangedEventArgs.Empty);
    }

    private JsonSerializerOptions GetSerializerOptions() {
        var serializerOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        // Each converter is a JsonConverter<object>, so members declared as object are read as the
        // id type instead of a JsonElement. Any other id type throws here, inside the request
        // task.
        if(organizationalUnitIdType == typeof(Guid)) {
            serializerOptions.Converters.Add(new GuidConverter());
        } else if(organizationalUnitIdType == typeof(int)) {
            serializerOptions.Converters.Add(new Int32Converter());
        } else if(organizationalUnitIdType == typeof(long)) {
            serializerOptions.Converters.Add(new Int64Converter());
        } else {
            throw new NotSupportedException(Localizer.Localize("Unsupported id type"));
        }
        return serializerOptions;
    }
    private class GuidConverter : JsonConverter<object> {
        public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            => reader.GetGuid();
        public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
            => throw new NotSupportedException();
    }
    private class Int32Converter : JsonConverter<object> {
        public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            => reader.GetInt32();
        public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
            => throw new NotSupportedException();
    }
    private class Int64Converter : JsonConverter<object> {
        public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            => reader.GetInt64();
        public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
            => throw new NotSupportedException();
    }
}
