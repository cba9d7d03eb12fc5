namespace Evvovio.Core.ComponentModel;

/// <summary>
/// The way two phone numbers are compared.
/// </summary>
public enum PhoneNumberComparison
{
    /// <summary>
    /// The numbers are compared as written.
    /// </summary>
    Ordinal,

    /// <summary>
    /// The numbers are compared after normalizing them.
    /// </summary>
    Normalized,
}
