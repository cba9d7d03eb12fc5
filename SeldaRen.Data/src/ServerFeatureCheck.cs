/*
 * Gives FeatureCheckBase its feature list and modification date from IFeatureService. Features are
 * loaded on a thread-pool thread, and failures are logged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evvovio.Common.Features;
using Evvovio.Core;
using Evvovio.Core.Logging;
using Serilog;

namespace SeldaRen.Data
{
    public class ServerFeatureCheck : FeatureCheckBase
    {
        private readonly IFeatureService featureService;

        public ServerFeatureCheck(IFeatureService featureService)
        {
            this.featureService = featureService;

            // featureService is assigned before this call because the overrides below read it.
            HasFeature(string.Empty);
        }

        private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();

        protected override Task<DateTime> GetModDateAsync()
        {
            // The service call is synchronous; FromResult only wraps its result in the Task the
            // base class expects.
            return Task.FromResult(featureService.GetModDate());
        }

        protected override async Task<IEnumerable<AdvFeature>> LoadFeaturesAsync()
        {
            return await Task.Run(() =>
            {
                try
                {
                    // Task.Run keeps the synchronous GetFeatures call off the caller's thread. An
                    // exception is logged and rethrown, so the base class still sees the failure.
                    return featureService.GetFeatures();
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error reading features.");
                    throw;
                }
            }).ConfigureAwait(false);
        }

        protected override void LoadingFeaturesFailed(Exception ex)
        {
            Log.Error("Die Features konnten nicht ausgelesen werden.", ex);
        }
    }
}
