/*
 * Flattens an exception and its InnerException chain into one string, optionally skipping
 * TargetInvocationException wrappers. It also classifies file-system errors.
 */
using System.Reflection;

namespace Evvovio.Core.Extensions;

public static class ExceptionExtensions
{
    public static string JoinMessages(this Exception exception, string separator = "\r\n", bool ignoreTargetInvocationExceptions = true)
    {
        ArgumentGuard.ThrowIfNull(exception, nameof(exception));
        ArgumentGuard.ThrowIfNull(separator, nameof(separator));

        StringBuilder builder = new StringBuilder();
        var exceptionAsTargetInvocation = exception as TargetInvocationException;
        // The outer message is dropped only when skipping is on and the outer exception is a
        // TargetInvocationException that wraps something, since the wrapped message follows in the
        // loop.
        if (ignoreTargetInvocationExceptions == false || exceptionAsTargetInvocation?.InnerException == null)
        {
            builder.Append(exception.Message);
        }

        for (Exception inner = exception.InnerException; inner != null; inner = inner.InnerException)
        {
            if (ignoreTargetInvocationExceptions && inner is TargetInvocationException)
            {
                continue;
            }

            // Skips an inner message that the text so far already ends with, so a wrapper
            // repeating its inner message appears once. For example, "A" wrapping "A" gives "A".
            if (builder.ToString().EndsWith(inner.Message, StringComparison.Ordinal))
            {
                continue;
            }

            builder.Append(separator);
            builder.Append(inner.Message);
        }

        return builder.ToString();
    }

    public static bool IsFileSystemException(this Exception exception)
    {
        // True for IOException and its subclasses, such as FileNotFoundException, and for
        // UnauthorizedAccessException.
        return exception is IOException || exception is UnauthorizedAccessException;
    }
}
