using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;

namespace Evvovio.Core.ComponentModel;

/// <summary>
/// Represents an IBAN.
/// </summary>
[BasedOn(typeof(string))]
public sealed class Iban
{
    private static readonly Regex IbanRegex = new Regex("^[A-Z]{2}[0-9]{2}[A-Z0-9]{8,30}$", RegexOptions.Compiled);

    private readonly string iban;

    /// <summary>
    ///  Initializes a new instance of the 'Iban' class.
    /// </summary>
    public Iban()
    {
        this.iban = string.Empty;
    }

    /// <summary>
    ///  Initializes a new instance of the 'Iban' class.
    /// </summary>
    /// <param name="iban">The IBAN to use.</param>
    public Iban(string iban)
    {
        ArgumentGuard.ThrowIfNull(iban);
        // Spaces are removed and letters upper-cased, so "de89 3704" and "DE893704" are stored,
        // compared and hashed the same way.
        this.iban = iban.Replace(" ", string.Empty, StringComparison.Ordinal).ToUpperInvariant();
    }

    /// <summary>
    /// Converts an 'Iban' instances to a string.
    /// </summary>
    /// <param name="iban">The 'Iban' instance.</param>
    /// <returns>The string value of the instance.</returns>
    [return: NotNullIfNotNull(nameof(iban))]
    public static implicit operator string(Iban iban) => iban is null ? null : iban.iban;

    /// <summary>
    /// Converts a string to an 'Iban' instance.
    /// </summary>
    /// <param name="iban">The string to convert.</param>
    /// <returns>The resulting 'Iban' instance.</returns>
    [return: NotNullIfNotNull(nameof(iban))]
    public static implicit operator Iban(string iban) => Iban.FromString(iban);

    /// <summary>
    /// Compares two instances with each other for equality.
    /// </summary>
    /// <param name="x">The first 'Iban' instance to compare.</param>
    /// <param name="y">The second 'Iban' instance to compare.</param>
    /// <returns>Indicates whether the instances are equal.</returns>
    public static bool operator ==(Iban x, Iban y) => Iban.Equals(x, y);

    /// <summary>
    /// Compares two instances with each other for inequality.
    /// </summary>
    /// <param name="x">The first 'Iban' instance to compare.</param>
    /// <param name="y">The second 'Iban' instance to compare.</param>
    /// <returns>Indicates whether the instances are unequal.</returns>
    public static bool operator !=(Iban x, Iban y) => !Iban.Equals(x, y);

    /// <summary>
    /// Compares two 'Iban' instances with each other for equality.
    /// </summary>
    /// <param name="left">The first 'Iban' instance to compare.</param>
    /// <param name="right">The second 'Iban' instance to compare.</param>
    /// <returns>Indicates whether the instances are equal.</returns>
    public static bool Equals(Iban left, Iban right) => string.Equals(left?.iban, right?.iban, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Converts a string into an 'Iban' instance.
    /// </summary>
    /// <param name="iban">The string containing an 'Iban'.</param>
    /// <returns>Resulting instance of an 'Iban'.</returns>
    [return: NotNullIfNotNull(nameof(iban))]
    public static Iban FromString(string iban) => iban == null ? null : new Iban(iban);

    /// <inheritdoc />
    public override string ToString() => this.iban;

    /// <summary>
    /// Converts the IBAN into a human readable format.
    /// </summary>
    /// <returns>A human readable representation of the IBAN.</returns>
    public string Format()
    {
        StringBuilder result = new StringBuilder();
        // Groups of four are joined by single spaces, with a shorter final group:
        // "DE89370400440532013000" becomes "DE89 3704 0044 0532 0130 00".
        for (int index = 0; index < this.iban.Length; index += 4)
        {
            if (result.Length > 0)
            {
                result.Append(' ');
            }

            int endIndex = Math.Min(index + 4, this.iban.Length);

            result.Append(this.iban[index..endIndex]);
        }

        return result.ToString();
    }

    /// <inheritdoc />
    public override bool Equals(object obj) => Iban.Equals(this, obj as Iban);

    /// <inheritdoc />
    public override int GetHashCode() => this.iban.GetHashCode(StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets a used for validating the IBAN.
    /// </summary>
    /// <returns>A value indicating whether the IBAN is valid or not.</returns>
    public bool IsValid()
    {
        // The format check runs first, which guarantees the length and the digit characters that
        // the checksum slicing relies on.
        return Iban.IbanRegex.IsMatch(this.iban) && Iban.IsIbanChecksumValid(this.iban);
    }

    /// <summary>
    /// Gets a used for validating the IBAN.
    /// </summary>
    /// <param name="iban">The IBAN to validate.</param>
    /// <returns>A value indicating whether the IBAN is valid or not.</returns>
    private static bool IsIbanChecksumValid(string iban)
    {
        // The country code is moved behind the account part and "00" takes the place of the check
        // digits, as in the ISO 7064 mod 97 scheme.
        string numericValue = $"{iban[4..]}{iban.AsSpan(0, 2)}00";
        // Letters map to two digits as 'A' becomes 10 and 'Z' becomes 35, since 'A' is 65 and 65 -
        // 55 = 10.
        string digits = Regex.Replace(numericValue, "[A-Z]", x => ((x.Value[0] - 55).ToString("00", CultureInfo.InvariantCulture)));

        if (!BigInteger.TryParse(digits, NumberStyles.Integer, CultureInfo.InvariantCulture, out BigInteger dividend))
        {
            return false;
        }

        // The check digits are 98 minus the remainder, always two digits: a remainder of 96 gives
        // "02".
        BigInteger remainder = 98 - (dividend % 97);

        return remainder.ToString("00", CultureInfo.InvariantCulture) == iban[2..4];
    }
}
