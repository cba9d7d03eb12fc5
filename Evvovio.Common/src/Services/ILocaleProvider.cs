namespace Evvovio.Common.Services;

/// <summary>
/// Provides the locale of the installation.
/// </summary>
public interface ILocaleProvider
{
	BusinessModel.Locale Locale { get; }
}
