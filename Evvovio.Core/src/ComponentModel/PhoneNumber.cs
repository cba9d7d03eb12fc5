namespace Evvovio.Core.ComponentModel;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// Represents a phone number.
/// </summary>
[BasedOn(typeof(string))]
public sealed class PhoneNumber
{
    private static readonly Regex ZeroBrackets = new Regex("\\( *0 *\\)");

    private readonly string number;

    /// <summary>
    ///  Initializes a new instance of the 'PhoneNumber' class.
    /// </summary>
    public PhoneNumber()
    {
        this.number = string.Empty;
    }

    /// <summary>
    ///  Initializes a new instance of the 'PhoneNumber' class.
    /// </summary>
    /// <param name="number">The phone number to use.</param>
    public PhoneNumber(string number)
    {
        ArgumentGuard.ThrowIfNull(number);
        // Only outer whitespace is trimmed. Inner formatting is kept, so ordinal equality stays
        // sensitive to spaces and separators.
        this.number = number.Trim();
    }

    /// <summary>
    /// Converts an 'PhoneNumber' instances to a string.
    /// </summary>
    /// <param name="number">The 'PhoneNumber' instance.</param>
    /// <returns>The string value of the instance.</returns>
    [return: NotNullIfNotNull(nameof(number))]
    public static implicit operator string(PhoneNumber number) => number is null ? null : number.number;

    /// <summary>
    /// Converts a string to an 'PhoneNumber' instance.
    /// </summary>
    /// <param name="number">The string to convert.</param>
    /// <returns>The resulting 'PhoneNumber' instance.</returns>
    [return: NotNullIfNotNull(nameof(number))]
    public static implicit operator PhoneNumber(string number) => PhoneNumber.FromString(number);

    /// <summary>
    /// Compares two instances with each other for equality.
    /// </summary>
    /// <param name="x">The first 'PhoneNumber' instance to compare.</param>
    /// <param name="y">The second 'PhoneNumber' instance to compare.</param>
    /// <returns>Indicates whether the instances are equal.</returns>
    public static bool operator ==(PhoneNumber x, PhoneNumber y) => PhoneNumber.Equals(x, y, PhoneNumberComparison.Ordinal);

    /// <summary>
    /// Compares two instances with each other for inequality.
    /// </summary>
    /// <param name="x">The first 'PhoneNumber' instance to compare.</param>
    /// <param name="y">The second 'PhoneNumber' instance to compare.</param>
    /// <returns>Indicates whether the instances are unequal.</returns>
    public static bool operator !=(PhoneNumber x, PhoneNumber y) => !PhoneNumber.Equals(x, y, PhoneNumberComparison.Ordinal);

    /// <summary>
    /// Compares two 'PhoneNumber' instances with each other for equality.
    /// </summary>
    /// <param name="left">The first 'PhoneNumber' instance to compare.</param>
    /// <param name="right">The second 'PhoneNumber' instance to compare.</param>
    /// <param name="comparison">The type of phone number comparison.</param>
    /// <returns>Indicates whether the instances are equal.</returns>
    public static bool Equals(PhoneNumber left, PhoneNumber right, PhoneNumberComparison comparison = PhoneNumberComparison.Ordinal) => comparison switch
    {
        PhoneNumberComparison.Ordinal => string.Equals(left?.number, right?.number, StringComparison.Ordinal),
        PhoneNumberComparison.Normalized => PhoneNumber.EqualsNormalized(left, right),
        _ => throw new ArgumentException("Unknown PhoneComparisonType", nameof(comparison)),
    };

    /// <summary>
    /// Converts a string into an 'PhoneNumber' instance.
    /// </summary>
    /// <param name="number">The string containing an 'PhoneNumber'.</param>
    /// <returns>Resulting instance of an 'PhoneNumber'.</returns>
    [return: NotNullIfNotNull(nameof(number))]
    public static PhoneNumber FromString(string number) => number == null ? null : new PhoneNumber(number);

    /// <inheritdoc />
    public override string ToString() => this.number;

    /// <summary>
    /// Gets the pure number (got rid of >+49<)
    /// </summary>
    /// <returns>Returns the number of the object.</returns>
    public string GetIndex()
    {
        // A "(0)" trunk marker and leading zeros are dropped, then all non-digits: "+49 (0)30 123"
        // becomes "4930123".
        return PhoneNumber.RemoveNonDigits(PhoneNumber.ZeroBrackets.Replace(this.number, string.Empty).TrimStart('0'));
    }

    /// <inheritdoc />
    public override bool Equals(object obj) => PhoneNumber.Equals(this, obj as PhoneNumber, PhoneNumberComparison.Ordinal);

    /// <inheritdoc />
    public override int GetHashCode() => this.number.GetHashCode(StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets a used for validating the phone number.
    /// </summary>
    /// <returns>A value indicating whether the phone number is valid or not.</returns>
    public bool IsValid()
    {
        int parens = 0;
        for (int index = 0; index < this.number.Length; index++)
        {
            switch (this.number[index])
            {
                // Valid input may contain digits, spaces, a '+' only as the first character,
                // balanced parentheses, and '-', '/' or '\' anywhere except first.
                case ' ':
                {
                    continue;
                }

                case '(':
                {
                    parens++;
                    continue;
                }

                case ')':
                {
                    // A ')' without an earlier open parenthesis drives the counter negative, and
                    // the character then falls through to return false.
                    if (--parens >= 0)
                    {
                        continue;
                    }

                    break;
                }

                case '+':
                {
                    if (index == 0)
                    {
                        continue;
                    }

                    break;
                }

                case '-':
                case '/':
                case '\\':
                {
                    if (index != 0)
                    {
                        continue;
                    }

                    break;
                }

                case >= '0' and <= '9':
                {
                    continue;
                }
            }

            return false;
        }

        // Parentheses left unclosed at the end also make the number invalid.
        return parens == 0;
    }

    /// <summary>
    /// Removes non-digits from a string.
    /// </summary>
    /// <param name="value">The string containing non-digits.</param>
    /// <returns>The string with all non-digit characters removed.</returns>
    private static string RemoveNonDigits(string value) => new string(value.Where(c => char.IsDigit(c)).ToArray());

    /// <summary>
    /// Checks whether to phone number are equal to each other.
    /// </summary>
    /// <param name="left">The first 'PhoneNumber'.</param>
    /// <param name="right">The second 'PhoneNumber'.</param>
    /// <returns>Indicates whether the phone numbers are equal.</returns>
    private static bool EqualsNormalized(PhoneNumber left, PhoneNumber right)
    {
        // Exactly one null is unequal. Two nulls are equal, because both become empty strings.
        if ((left == null && right != null) || (left != null && right == null))
        {
            return false;
        }

        string l = left?.number ?? string.Empty;
        string r = right?.number ?? string.Empty;

        if (l.StartsWith('+'))
        {
            // A leading '+' is written as the "00" international prefix, so "+49 30" and "0049 30"
            // compare equal.
            l = $"00{l[1..^0]}";
        }

        if (r.StartsWith('+'))
        {
            r = $"00{r[1..^0]}";
        }

        // The "(0)" marker is removed before the non-digits are stripped, because otherwise its
        // zero would remain: "+49 (0)30" becomes "004930".
        l = PhoneNumber.ZeroBrackets.Replace(l, string.Empty);
        r = PhoneNumber.ZeroBrackets.Replace(r, string.Empty);

        l = PhoneNumber.RemoveNonDigits(l);
        r = PhoneNumber.RemoveNonDigits(r);

        return l == r;
    }
}
