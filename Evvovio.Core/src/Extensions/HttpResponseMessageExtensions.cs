using System.Net.Http;

namespace Evvovio.Core.Extensions;

public static class HttpResponseMessageExtensions
{
    /// <summary>
    /// This method should be called instead of <see cref="HttpResponseMessage.EnsureSuccessStatusCode"/> to ensure, that
    /// an error message is returned by the server. This method should then also be used to retrieve an error message from
    /// <see cref="HttpRequestException"/>
    /// </summary>
    public static void EnsureSuccessStatusCodeAndReadError(this HttpResponseMessage response)
    {
        ArgumentGuard.ThrowIfNull(response, nameof(response));
        if (!response.IsSuccessStatusCode)
        {
            using (var stream = response.Content.ReadAsStream())
            {
                string message = stream.ReadAsString();
                // A body that is only an empty JSON string, two quote characters, is treated as
                // empty.
                if (string.IsNullOrEmpty(message) || message == @"""""")
                {
                    message = response.ReasonPhrase;
                }

                // The status code goes on the exception, so callers can tell errors apart without
                // parsing the message.
                throw new HttpRequestException(message, null, response.StatusCode);
            }
        }
    }
}
