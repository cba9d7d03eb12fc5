namespace Evvovio.Common.Features;

using System;
using System.Collections.Generic;

/// <summary>
/// Reads the enabled features.
/// </summary>
public interface IFeatureService
{
	IEnumerable<AdvFeature> GetFeatures();

	/// <summary>
	/// Gets the time the features were last changed.
	/// </summary>
	DateTime GetModDate();
}
