/*
 * Combines two LocalizableStrings so that the second supplies the text whenever the first yields
 * null or an empty string. The rule applies both to explicit localization and to plain string
 * conversion.
 */
using System.Globalization;

namespace Evvovio.Core.Localization
{
    /// <summary>
    /// <see cref="LocalizableString"/> falling back to another string when the <see cref="primaryString"/> could not be resolved
    /// </summary>
    public class FallbackLocalizableString : LocalizableString
    {
        private readonly LocalizableString primaryString;
        private readonly LocalizableString fallbackString;

        public FallbackLocalizableString(LocalizableString primaryString, LocalizableString fallbackString)
        {
            this.primaryString = primaryString;
            this.fallbackString = fallbackString;
        }

        public override string Localize(CultureInfo cultureInfo = null)
        {
            // The fallback is localized only when needed, with the same culture. For example,
            // primary "" and fallback "Save" gives "Save".
            string value = primaryString.Localize(cultureInfo);
            if (string.IsNullOrEmpty(value))
            {
                value = fallbackString.Localize(cultureInfo);
            }

            return value;
        }

        public override void SetDefaultCulture(CultureInfo cultureInfo)
        {
            // Both parts receive the culture, because ToString may read either one.
            primaryString.SetDefaultCulture(cultureInfo);
            fallbackString.SetDefaultCulture(cultureInfo);
        }

        public override string ToString()
        {
            // Applies the same rule as Localize, but through each part's own ToString, which may
            // use the default culture set above.
            string value = primaryString.ToString();
            if (string.IsNullOrEmpty(value))
            {
                value = fallbackString.ToString();
            }

            return value;
        }
    }
}
