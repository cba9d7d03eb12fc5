// Part of the stand-in for Microsoft.Security.Extensions (see FileSignatureInfo.cs).
namespace Microsoft.Security.Extensions;

/// <summary>
/// The state of a file's Authenticode signature.
/// </summary>
public enum SignatureState
{
    Unsigned,
    SignedAndTrusted,
    SignedAndNotTrusted,
    Invalid
}
