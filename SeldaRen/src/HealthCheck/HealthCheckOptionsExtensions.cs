/*
 * This extension replaces the health endpoint's response writer with one that serialises the
 * HealthReport as JSON. It gives the overall status and total duration, plus one object per
 * registered check, keyed by the check's name.
 */
using System.Linq;
using System.Text.Json;

using Microsoft.AspNetCore.Diagnostics.HealthChecks;
using Microsoft.AspNetCore.Http;

namespace SeldaRen.HealthCheck
{
    /// <summary>
    /// Erweiterungsmethoden für <see cref="HealthCheckOptions"/>.
    /// </summary>
    public static class HealthCheckOptionsExtensions
    {
        /// <summary>
        /// Schreibt den Bericht als JSON: status, totalDuration und results.&lt;Check&gt; mit status,
        /// description, duration und data.
        /// </summary>
        public static HealthCheckOptions SetJsonResponseWriter(this HealthCheckOptions options)
        {
            options.ResponseWriter = (context, report) =>
            {
                context.Response.ContentType = "application/json; charset=utf-8";
                // Status values are enum names such as "Healthy" or "Unhealthy". Durations use
                // TimeSpan.ToString, for example "00:00:00.0123456".
                var result = new
                {
                    status = report.Status.ToString(),
                    totalDuration = report.TotalDuration.ToString(),
                    results = report.Entries.ToDictionary(
                        entry => entry.Key,
                        entry => new
                        {
                            status = entry.Value.Status.ToString(),
                            description = entry.Value.Description,
                            duration = entry.Value.Duration.ToString(),
                            data = entry.Value.Data,
                        }),
                };
                // The default JsonSerializer settings keep the property names exactly as written
                // here.
                return context.Response.WriteAsync(JsonSerializer.Serialize(result));
            };
            // The options are returned so the call can be chained when mapping the endpoint.
            return options;
        }
    }
}
