// Part of the stand-in for Microsoft.Security.Extensions (see FileSignatureInfo.cs).
namespace Microsoft.Security.Extensions;

/// <summary>
/// Why a signature has its state.
/// </summary>
public enum SignatureStateReason
{
    /// <summary>Nothing to report (unsigned, or signed and verified).</summary>
    None,

    /// <summary>The file's content does not match its signature.</summary>
    FileSignatureCorrupted,

    /// <summary>The signer's certificate does not match the signature.</summary>
    CertificateMisMatch,

    /// <summary>The signature could not be verified here.</summary>
    UnspecifiedError
}
