using System.Globalization;

namespace Evvovio.Core.Localization;

/// <summary>
/// Translates texts with the resource files of one assembly.
/// </summary>
public interface ILocalizationService
{
    string Localize(string inputString);

    string Localize(string inputString, params object[] arguments);

    string LocalizeForCulture(CultureInfo culture, string inputString);

    string LocalizeForCulture(CultureInfo culture, string inputString, params object[] arguments);
}
