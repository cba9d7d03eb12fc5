using System.Globalization;

namespace Evvovio.Core.Localization
{
    /// <summary>
    /// Wraps a string so that it can be used as <see cref="LocalizableString"/>
    /// </summary>
    public class ConstLocalizableString : LocalizableString
    {
        private readonly string value;

        /// <summary>
        /// Gets an empty string wrapped as <see cref="LocalizableString"/>
        /// </summary>
        public static ConstLocalizableString Empty { get; } = new ConstLocalizableString(string.Empty);

        public ConstLocalizableString(string value)
        {
            this.value = value;
        }

        /// <summary>
        /// The wrapped text never depends on culture, so there is nothing to store.
        /// </summary>
        public override void SetDefaultCulture(CultureInfo cultureInfo)
        {
        }

        /// <summary>
        /// Returns the wrapped string
        /// </summary>
        public override string ToString()
        {
            // Calls ToString on the wrapped value, so a null wrapped value throws here, while
            // Localize returns null.
            return value.ToString();
        }

        /// <summary>
        /// Returns the wrapped string
        /// </summary>
        public override string Localize(CultureInfo cultureInfo = null)
        {
            return value;
        }
    }
}
