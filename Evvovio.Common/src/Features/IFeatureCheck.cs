namespace Evvovio.Common.Features;

/// <summary>
/// Tells whether a feature is enabled.
/// </summary>
public interface IFeatureCheck
{
	bool HasFeature(string featureName);
}
