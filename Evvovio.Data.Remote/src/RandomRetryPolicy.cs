namespace Evvovio.Data.Remote
{
    using System;
    using Evvovio.Core;
    using Evvovio.Core.Localization;
    using Evvovio.Core.Logging;
    using Microsoft.AspNetCore.SignalR.Client;
    using Serilog;
    using Serilog.Events;

    /// <summary>
    /// The default retry policy.
    /// </summary>
    /// <remarks>
    /// https://learn.microsoft.com/en-us/aspnet/core/signalr/dotnet-client#configure-automatic-reconnect
    /// https://learn.microsoft.com/en-us/aspnet/core/signalr/dotnet-client#retry-policy
    /// </remarks>
    /// <example>
    /// new HubConnectionBuilder()
    ///    .WithAutomaticReconnect(new RandomRetryPolicy()) //This is important if server breaks connection (e.g. during a release)
    ///     .WithUrl(nav.ToAbsoluteUri("./DataDispatcher"))
    ///     .AddMessagePackProtocol()
    ///     .Build();
    /// </example>
    /// <inheritdoc />
    public class RandomRetryPolicy : IRetryPolicy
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
        /// The random
        /// </summary>
        private readonly Random random = new();

        /// <summary>
        /// The maximum total timeout. Null means no limit.
        /// </summary>
        public TimeSpan? MaximumTotalTimeout { get; set; } = TimeSpan.FromSeconds(60);

        /// <summary>
        /// The maximum duration per retry.
        /// </summary>
        public TimeSpan MaxiumDurationPerRetry { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>
        /// The minimum duration per retry. This is the minimum duration that is used for a retry.
        /// </summary>
        public TimeSpan MinimumDurationPerRetry { get; set; } = TimeSpan.FromSeconds(0);

        /// <inheritdoc />
        public TimeSpan? NextRetryDelay(RetryContext retryContext)
        {
            ArgumentGuard.ThrowIfNull(retryContext, nameof(retryContext));

            // This is checked on every call, so an invalid setting fails at the first reconnect
            // attempt rather than when it is set. Equal values are also rejected.
            if (this.MaxiumDurationPerRetry <= this.MinimumDurationPerRetry)
            {
                throw new InvalidOperationException(Localizer.Localize("{0} must be greater than {1}", nameof(this.MaxiumDurationPerRetry), nameof(this.MinimumDurationPerRetry)));
            }

            // Returning null tells the SignalR client to stop reconnecting. With a null maximum
            // total timeout, retries never stop.
            if (this.MaximumTotalTimeout != null && retryContext.ElapsedTime >= this.MaximumTotalTimeout)
            {
                Log.Warning($"Maximum total Timeout reached. Retry count: {retryContext.PreviousRetryCount + 1}, elapsed time: {retryContext.ElapsedTime}");

                return null;
            }

            // The delay is drawn uniformly between the minimum and the maximum. With the defaults
            // of 0s and 10s, a draw of 0.35 gives a delay of 3.5s.
            var maximumWaitTime = this.MaxiumDurationPerRetry - this.MinimumDurationPerRetry;
            var randomWaitTime = random.NextDouble() * maximumWaitTime.TotalSeconds;
            var result = TimeSpan.FromSeconds(randomWaitTime + this.MinimumDurationPerRetry.TotalSeconds);
            Log.Debug($"Waiting {result.TotalMilliseconds}ms for next retry. Retry count: {retryContext.PreviousRetryCount + 1}, elapsed time: {retryContext.ElapsedTime}");

            return result;
        }
    }
}
