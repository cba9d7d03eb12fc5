namespace Evvovio.Common.Features;

using Evvovio.Core;

public static class FeatureCheckExtensions
{
	/// <summary>
	/// Whether the services of an Akt are numbered by AktLeistungId.
	/// </summary>
	public static bool UseAktLeistungId(this IFeatureCheck featureCheck)
	{
		ArgumentGuard.ThrowIfNull(featureCheck, nameof(featureCheck));

		return featureCheck.HasFeature("AktLeistungId");
	}
}
