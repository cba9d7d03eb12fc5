using System;
using System.Net;
using System.Threading.Tasks;
using Evvovio.Core;
using Evvovio.Data.Remote.Json;
using Microsoft.AspNetCore.Mvc;

namespace Evvovio.Data.Remote.AspNetCore;

/// <summary>
/// Represents a result that, when executed using the Evvovio.Data.Remote.Json and JsonSerializer, will produce an HttpResponse.
/// </summary>
public class JsonSerializationResult : IActionResult
{
    private readonly IJsonSerializer jsonSerializer;
    private readonly object? value;
    private readonly JsonOptions? jsonOptions;

    /// <summary>
    /// Gets the HttpStatusCode.
    /// </summary>
    public HttpStatusCode HttpStatusCode { get; init; } = HttpStatusCode.OK;

    /// <summary>
    /// Creates a new JsonSerializationResult
    /// </summary>
    /// <param name="value">The value that will be serialized to Json</param>
    /// <param name="jsonSerializer">The JsonSerializer used to serialize</param>
    /// <param name="options">Custom JsonOptions</param>
    public JsonSerializationResult(object? value, IJsonSerializer jsonSerializer, JsonOptions? options = null)
    {
        // Only the serializer is required; value and options may be null.
        ArgumentGuard.ThrowIfNull(jsonSerializer, nameof(jsonSerializer));
        this.jsonSerializer = jsonSerializer;
        this.value = value;
        this.jsonOptions = options;
    }

    /// <inheritdoc/>
    public async Task ExecuteResultAsync(ActionContext context)
    {
        ArgumentGuard.ThrowIfNull(context, nameof(context));
        // Status must be set before StartAsync, because headers and status code can no longer
        // change once the response has started.
        context.HttpContext.Response.StatusCode = (int)this.HttpStatusCode;
        await context.HttpContext.Response.StartAsync().ConfigureAwait(false);
        // Value and options are passed unchanged, null included, and the output goes directly into
        // the response PipeWriter.
        await this.jsonSerializer.SerializeAsync(this.value, context.HttpContext.Response.BodyWriter, this.jsonOptions).ConfigureAwait(false);
    }
}
