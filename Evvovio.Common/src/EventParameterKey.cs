namespace Evvovio.Common;

/// <summary>
/// Keys of the parameters that bus events carry.
/// </summary>
public enum EventParameterKey
{
	/// <summary>
	/// The Kürzel of the current user.
	/// </summary>
	SachbearbeiterKurz,

	/// <summary>
	/// The same key as <see cref="SachbearbeiterKurz"/>: the current user is written under this name and read under the other.
	/// </summary>
	SachbearbeiterId = SachbearbeiterKurz,
}
