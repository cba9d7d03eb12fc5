namespace Evvovio.Core.ComponentModel;

using Evvovio.Core.Extensions;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// Represents an email address an offers methods for validation functionality.
/// </summary>
[BasedOn(typeof(string))]
public sealed class EmailAddress
{
    /// <summary>
    /// Requires a dot followed by at least two word characters at the end, so "example.com" passes
    /// and "localhost" or "a.b" fail.
    /// </summary>
    private static readonly Regex DomainRegex = new Regex(@"^.+\.\w{2,}$", RegexOptions.Compiled);

    private readonly string emailAddress;

    /// <summary>
    ///  Initializes a new instance of the 'EmailAddress' class.
    /// </summary>
    public EmailAddress()
    {
        this.emailAddress = string.Empty;
    }

    /// <summary>
    ///  Initializes a new instance of the 'EmailAddress' class.
    /// </summary>
    /// <param name="address">The address to store.</param>
    public EmailAddress(string address)
    {
        // A null address is accepted here, and then Split and GetHashCode would throw. FromString
        // avoids this by returning null for null input.
        this.emailAddress = address;
    }

    /// <summary>
    /// Gets the local part of the email address.
    /// </summary>
    public string LocalPart => this.Split().localPart;

    /// <summary>
    /// Gets the domain part of the email address.
    /// </summary>
    public string DomainPart => this.Split().domainPart;

    /// <summary>
    /// Converts an 'EmailAddress' instances to a string.
    /// </summary>
    /// <param name="email">The 'EmailAddress' instance.</param>
    /// <returns>The string value of the instance.</returns>
    [return: NotNullIfNotNull(nameof(email))]
    public static implicit operator string(EmailAddress email)
    {
        return email is null ? null : email.emailAddress;
    }

    /// <summary>
    /// Converts a string to an 'EmailAddress' instance.
    /// </summary>
    /// <param name="email">The string to convert.</param>
    /// <returns>The resulting 'EmailAddress' instance.</returns>
    [return: NotNullIfNotNull(nameof(email))]
    public static implicit operator EmailAddress(string email) => EmailAddress.FromString(email);

    /// <summary>
    /// Compares two instances with each other for equality.
    /// </summary>
    /// <param name="x">The first 'EmailAddress' instance to compare.</param>
    /// <param name="y">The second 'EmailAddress' instance to compare.</param>
    /// <returns>Indicates whether the instances are equal.</returns>
    public static bool operator ==(EmailAddress x, EmailAddress y) => EmailAddress.Equals(x, y);

    /// <summary>
    /// Compares two instances with each other for inequality.
    /// </summary>
    /// <param name="x">The first 'EmailAddress' instance to compare.</param>
    /// <param name="y">The second 'EmailAddress' instance to compare.</param>
    /// <returns>Indicates whether the instances are unequal.</returns>
    public static bool operator !=(EmailAddress x, EmailAddress y) => !EmailAddress.Equals(x, y);

    /// <summary>
    /// Compares two 'EmailAddress' instances with each other for equality.
    /// </summary>
    /// <param name="left">The first 'EmailAddress' instance to compare.</param>
    /// <param name="right">The second 'EmailAddress' instance to compare.</param>
    /// <returns>Indicates whether the instances are equal.</returns>
    public static bool Equals(EmailAddress left, EmailAddress right) => string.Equals(left?.emailAddress, right?.emailAddress, StringComparison.Ordinal);

    /// <summary>
    /// Converts a string into an 'EmailAddress' instance.
    /// </summary>
    /// <param name="email">The string containing an 'EmailAddress'.</param>
    /// <returns>Resulting instance of an 'EmailAddress'.</returns>
    [return: NotNullIfNotNull(nameof(email))]
    public static EmailAddress FromString(string email) => email == null ? null : new EmailAddress(email);

    /// <inheritdoc />
    public override string ToString() => this.emailAddress;

    /// <inheritdoc />
    public override bool Equals(object obj) => EmailAddress.Equals(this, obj as EmailAddress);

    /// <inheritdoc />
    public override int GetHashCode() => this.emailAddress.GetHashCode(StringComparison.Ordinal);

    /// <summary>
    /// Gets a used for validating the email address.
    /// </summary>
    /// <returns>A value indicating whether the email address is valid or not.</returns>
    public bool IsValid()
    {
        (string localPart, string domainPart) = this.Split();

        // An address with no '@', or with nothing before or after the last '@', is invalid.
        if (string.IsNullOrEmpty(localPart) || string.IsNullOrEmpty(domainPart))
        {
            return false;
        }

        if (!EmailAddress.DomainRegex.IsMatch(domainPart) || domainPart.Any(char.IsWhiteSpace))
        {
            return false;
        }

        // A quote character, either ' or ", toggles quoting. Inside quotes, spaces and '@' are
        // allowed in the local part, but control characters never are.
        bool isInQuote = false;
        foreach (char c in localPart)
        {
            if (c.IsIn('\'', '"'))
            {
                isInQuote = !isInQuote;
            }
            else if (c < ' ' || (!isInQuote && (c == ' ' || c == '@')))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Splits an email address into a local and a domain part.
    /// </summary>
    /// <returns>Resulting local and domain part.</returns>
    private (string localPart, string domainPart) Split()
    {
        // The last '@' is used because a quoted local part may itself contain '@'.
        int atOffset = this.emailAddress.LastIndexOf("@", StringComparison.InvariantCulture);
        if (atOffset < 0)
        {
            return (string.Empty, string.Empty);
        }

        string domainPart = this.emailAddress[(atOffset + 1)..];
        return (this.emailAddress.Substring(0, atOffset), domainPart);
    }
}
