namespace Evvovio.Common.Features;

using System;

/// <summary>
/// An enabled feature.
/// </summary>
public class AdvFeature
{
	public string Kürzel { get; set; }

	public string? Erweiterung { get; set; }

	public DateTime? Datum { get; set; }
}
