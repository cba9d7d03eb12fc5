using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Evvovio.Core.Localization
{
    /// <summary>
    /// Abstraction for a localizable string
    /// </summary>
    public abstract class LocalizableString : IComparable<string>, IComparable<LocalizableString>
    {
        /// <summary>
        /// Sets the default culture which will be used when the <see cref="LocalizableString"/> will be used as regular <see cref="string"/>.
        /// </summary>
        /// <param name="cultureInfo">Default culture.</param>
        public abstract void SetDefaultCulture(CultureInfo cultureInfo);

        /// <summary>
        /// Gets the localized string for a given <see cref="CultureInfo"/>.
        /// </summary>
        /// <param name="cultureInfo">Translate to culture info.</param>
        public abstract string Localize(CultureInfo cultureInfo = null);

        /// <summary>Converts the value of the current object to its equivelent string representation.</summary>
        /// <returns>The string representation of the current value.</returns>
        public abstract override string ToString();

        /// <summary>
        /// Converts the value of given <paramref name="localizeableString"/> to its equivelent string representation.
        /// </summary>
        /// <param name="localizeableString">This specific instance</param>
        /// <returns>The string representation of the current value.</returns>
        [return: NotNullIfNotNull("localizeableString")]
        public static implicit operator string(LocalizableString localizeableString)
        {
            // The conversion goes through ToString, so it uses the default culture set through
            // SetDefaultCulture, not a culture passed in.
            return localizeableString?.ToString();
        }

        /// <summary>
        /// Compares if two <see cref="LocalizableString"/> instances are equal.
        /// </summary>
        public static bool operator ==(LocalizableString left, LocalizableString right)
        {
            // Both sides are converted to strings first. Two nulls are equal, and null never
            // equals a non-null value.
            return string.Equals(left, right, StringComparison.CurrentCulture);
        }

        /// <summary>
        /// Compares if two <see cref="LocalizableString"/> instances are not equal.
        /// </summary>
        public static bool operator !=(LocalizableString left, LocalizableString right)
        {
            return !(left == right);
        }

        public int CompareTo(string other)
        {
            return string.Compare(this, other, StringComparison.CurrentCulture);
        }

        public int CompareTo(LocalizableString other)
        {
            return string.Compare(this, other, StringComparison.CurrentCulture);
        }

        /// <summary>
        /// Compares the text with any object's ToString, so a LocalizableString can equal a plain
        /// string. This makes equality not symmetric with string.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            return string.Equals(ToString(), obj?.ToString(), StringComparison.CurrentCulture);
        }

        public override int GetHashCode()
        {
            // Hashes the current text, so the hash changes when the default culture or the current
            // culture changes. Avoid using these objects as keys while the culture can change.
            return ToString().GetHashCode(StringComparison.CurrentCulture);
        }
    }
}
