using Serilog;
using Serilog.Events;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Evvovio.Core.Logging
{
    /// <summary>
    /// Adds logging utilities to the <see cref="ILogger"/> interface.
    /// </summary>
    public static class LoggerExtensions
    {
        /// <summary>
        /// Automatically attach the type argument to output templates as the SourceContext property.
        /// </summary>
        /// <param name="logger">The logger on which the context gets applied.</param>
        /// <returns>A logger which will tag all log events with the source context type name.</returns>
        public static ILogger ForCurrentClass(this ILogger logger)
        {
            _ = ArgumentGuard.ThrowIfNull(logger);

            // Frame 1 is the caller of this method; inlining of the caller can make the reported
            // type differ.
            var declaringType = new StackFrame(1, false).GetMethod()!.DeclaringType;

            return logger.ForContext(declaringType);
        }

        /// <summary>
        /// The returned scope writes the method end and, at Debug, the duration when disposed.
        /// </summary>
        static public IDisposable LogScope(this ILogger log, [CallerMemberName] string? method = null, params object?[] args)
        {
            _ = ArgumentGuard.ThrowIfNull(log);

            return new LogScope(log, method, args);
        }

        /// <summary>
        /// Creates a new method start log-entry.
        /// </summary>
        /// <param name="log">The logger.</param>
        /// <param name="method">The method name.</param>
        /// <param name="args">The method parameter values.</param>
        public static void MethodStart(this ILogger log, [CallerMemberName] string? method = null, params object?[] args)
        {
            // Nothing is built unless Verbose is enabled, so calls at lower levels stay cheap.
            if (log?.IsEnabled(LogEventLevel.Verbose) != true)
            {
                return;
            }

            var argsString = method + "(";
            if (args != null)
            {
                // Example: two args give "Save({@param0}, {@param1}) Start", each destructured
                // into the event.
                argsString += string.Join(", ", args.Select((e, i) => "{@param" + i + "}"));
            }

            argsString += ") Start";

            log.Verbose(argsString, args);
        }

        /// <summary>
        /// Creates a new method end log-entry.
        /// </summary>
        /// <param name="log">The logger.</param>
        /// <param name="method">The method name.</param>
        public static void MethodEnd(this ILogger log, [CallerMemberName] string? method = null)
        {
            log?.Verbose(method + " End");
        }
    }
}
