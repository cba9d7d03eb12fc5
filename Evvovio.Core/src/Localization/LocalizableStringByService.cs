/*
 * A LocalizableString backed by an ILocalizationService. It looks up an optional key first and
 * falls back to translating the original text. It can also cache one value localized for a default
 * culture, which ToString then returns.
 */
using System.Globalization;

namespace Evvovio.Core.Localization;

/// <summary>
/// <see cref="LocalizableString"/> which resolves the specific string for every language the first time
/// the <see cref="LocalizableString.Localize"/> method is called, using a <see cref="ILocalizationService"/>.
/// </summary>
public class LocalizableStringByService : LocalizableString
{
    private readonly ILocalizationService localizationService;
    private readonly string originalValue;
    private readonly string key;
    /// <summary>
    /// Cached result for the default culture. While it is null, ToString localizes on every call
    /// with the service's current culture.
    /// </summary>
    private string localizedValue;

    public LocalizableStringByService(ILocalizationService localizationService, string value, string key = null, CultureInfo defaultCulture = null)
    {
        this.localizationService = localizationService;
        originalValue = value;
        this.key = key;
        // When a default culture is given, a lookup runs during construction, so the service must
        // already be usable.
        SetDefaultCulture(defaultCulture);
    }

    public override void SetDefaultCulture(CultureInfo cultureInfo)
    {
        localizedValue = cultureInfo != null ? Localize(cultureInfo) : null;
    }

    public override string Localize(CultureInfo cultureInfo = null)
    {
        if (!string.IsNullOrEmpty(key))
        {
            // A non-empty key result wins; an empty one, such as a key with no resource, falls
            // through to the original text.
            string value = Localize(cultureInfo, key);
            if (!string.IsNullOrEmpty(value))
            {
                return value;
            }
        }

        if (string.IsNullOrEmpty(originalValue))
        {
            // With no usable key result and no text, returns empty without calling the service.
            return string.Empty;
        }

        return Localize(cultureInfo, originalValue);
    }

    public override string ToString()
    {
        return localizedValue ?? Localize(null);
    }

    private string Localize(CultureInfo culture, string value)
    {
        // A null culture goes through Localize, which uses the service's own current culture;
        // otherwise the culture-specific call is made.
        return culture == null ? localizationService.Localize(value) : localizationService.LocalizeForCulture(culture, value);
    }
}
