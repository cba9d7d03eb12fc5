namespace Evvovio.Core.Localization;

/// <summary>
/// Looks up the texts of one culture.
/// </summary>
public interface IStringLocalizer
{
    LocalizedString this[string name] { get; }

    LocalizedString this[string name, params object[] arguments] { get; }
}
