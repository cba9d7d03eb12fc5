namespace Evvovio.Common.Features;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Caches the features and loads them again when their modification date changes.
/// </summary>
public abstract class FeatureCheckBase : IFeatureCheck
{
	private readonly object lockObject = new();

	private IReadOnlyList<AdvFeature> features = Array.Empty<AdvFeature>();

	private DateTime? modDate;

	public bool HasFeature(string featureName)
	{
		lock (lockObject)
		{
			try
			{
				var currentModDate = GetModDateAsync().GetAwaiter().GetResult();
				if (currentModDate != modDate)
				{
					features = LoadFeaturesAsync().GetAwaiter().GetResult().ToList();
					modDate = currentModDate;
				}
			}
			catch (Exception ex)
			{
				// The features loaded last stay in use, and the next query tries again.
				LoadingFeaturesFailed(ex);
			}

			return features.Any(x => string.Equals(x.Kürzel, featureName, StringComparison.OrdinalIgnoreCase));
		}
	}

	protected abstract Task<DateTime> GetModDateAsync();

	protected abstract Task<IEnumerable<AdvFeature>> LoadFeaturesAsync();

	protected virtual void LoadingFeaturesFailed(Exception ex)
	{
	}
}
