/*
 * Disposable scope that writes a verbose start entry with the arguments on creation and a verbose
 * end entry on disposal, plus a debug entry with the elapsed milliseconds when debug logging was
 * enabled at creation.
 */
using Serilog;
using Serilog.Events;
using System;
using System.Diagnostics;

#nullable enable

namespace Evvovio.Core.Logging
{
    internal class LogScope : IDisposable
    {
        private readonly ILogger log;
        private readonly string scopeName;
        private Stopwatch? sw;

        internal LogScope(ILogger log, string scopeName, params object?[] args)
        {
            _ = ArgumentGuard.ThrowIfNull(log);
            this.log = log;
            this.scopeName = scopeName;

            log.MethodStart(scopeName, args);

            if (this.log.IsEnabled(LogEventLevel.Debug))
            {
                this.sw = new Stopwatch();
                this.sw.Start();
            }
        }

        public void Dispose()
        {
            this.sw?.Stop();

            this.log.MethodEnd(this.scopeName);

            if (this.sw != null)
            {
                // The name is left-aligned in 50 characters, e.g. "Load" gets 46 spaces before the
                // tab and duration; clearing the stopwatch makes a second Dispose skip this entry.
                this.log?.Debug($"{this.scopeName,-50} Duration(ms):\t{this.sw!.Elapsed.TotalMilliseconds}");
                this.sw = null;
            }
        }
    }
}
