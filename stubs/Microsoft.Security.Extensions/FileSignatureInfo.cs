// Stand-in for the Windows-only package Microsoft.Security.Extensions (used where UseStandIns is
// true, see Directory.Build.props). GetFromFileStream reads the Authenticode signature from the
// PE certificate table of the file: a file without one is unsigned; a signature is checked (CMS
// signature, the file's Authenticode digest, the certificate chain) and reported as signed only
// when all of that verifies here. What cannot be verified is reported Invalid, never as signed.
using System.Formats.Asn1;
using System.Reflection.PortableExecutable;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace Microsoft.Security.Extensions;

/// <summary>
/// The Authenticode signature information of a file.
/// </summary>
public sealed class FileSignatureInfo
{
    private const ushort PkcsSignedData = 2;

    private FileSignatureInfo(SignatureState state, SignatureStateReason reason, X509Certificate2 signingCertificate = null)
    {
        State = state;
        StateReason = reason;
        SigningCertificate = signingCertificate;
    }

    public X509Certificate2 SigningCertificate { get; }

    public SignatureState State { get; }

    public SignatureStateReason StateReason { get; }

    /// <summary>
    /// Reads the signature information of the PE file in the stream.
    /// </summary>
    public static FileSignatureInfo GetFromFileStream(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);

        var file = new byte[stream.Length];
        stream.Position = 0;
        stream.ReadExactly(file);

        int checksumOffset, certificateEntryOffset, tableOffset, tableSize;
        using (var peReader = new PEReader(new MemoryStream(file)))
        {
            var headers = peReader.PEHeaders;
            var directory = headers.PEHeader!.CertificateTableDirectory;
            if (directory.Size == 0)
            {
                return new FileSignatureInfo(SignatureState.Unsigned, SignatureStateReason.None);
            }

            checksumOffset = headers.PEHeaderStartOffset + 64;
            certificateEntryOffset = headers.PEHeaderStartOffset + (headers.PEHeader.Magic == PEMagic.PE32Plus ? 144 : 128);
            // The certificate table's "RVA" is a file offset.
            tableOffset = directory.RelativeVirtualAddress;
            tableSize = directory.Size;
        }

        if (tableOffset + 8 > file.Length || BitConverter.ToUInt16(file, tableOffset + 6) != PkcsSignedData)
        {
            return new FileSignatureInfo(SignatureState.Invalid, SignatureStateReason.UnspecifiedError);
        }

        var length = BitConverter.ToInt32(file, tableOffset);
        var cms = new SignedCms();
        try
        {
            cms.Decode(file.AsSpan(tableOffset + 8, Math.Min(length, tableSize) - 8));
        }
        catch (CryptographicException)
        {
            return new FileSignatureInfo(SignatureState.Invalid, SignatureStateReason.FileSignatureCorrupted);
        }

        var signer = cms.SignerInfos.Count > 0 ? cms.SignerInfos[0] : null;
        var certificate = signer?.Certificate;
        if (certificate == null)
        {
            return new FileSignatureInfo(SignatureState.Invalid, SignatureStateReason.UnspecifiedError);
        }

        try
        {
            signer.CheckSignature(verifySignatureOnly: true);
        }
        catch (CryptographicException)
        {
            return new FileSignatureInfo(SignatureState.Invalid, SignatureStateReason.CertificateMisMatch, certificate);
        }

        if (!TryReadDigest(cms.ContentInfo.Content, out var algorithm, out var signedDigest))
        {
            // A digest that can't be read can't vouch for the file's content.
            return new FileSignatureInfo(SignatureState.Invalid, SignatureStateReason.FileSignatureCorrupted, certificate);
        }

        using var hash = IncrementalHash.CreateHash(algorithm);
        hash.AppendData(file, 0, checksumOffset);
        hash.AppendData(file, checksumOffset + 4, certificateEntryOffset - checksumOffset - 4);
        hash.AppendData(file, certificateEntryOffset + 8, tableOffset - certificateEntryOffset - 8);
        hash.AppendData(file, tableOffset + tableSize, file.Length - tableOffset - tableSize);
        if (!CryptographicOperations.FixedTimeEquals(hash.GetHashAndReset(), signedDigest))
        {
            return new FileSignatureInfo(SignatureState.Invalid, SignatureStateReason.FileSignatureCorrupted, certificate);
        }

        using var chain = new X509Chain();
        chain.ChainPolicy.ApplicationPolicy.Add(new Oid("1.3.6.1.5.5.7.3.3")); // code signing
        chain.ChainPolicy.ExtraStore.AddRange(cms.Certificates);
        var trusted = chain.Build(certificate);
        return new FileSignatureInfo(trusted ? SignatureState.SignedAndTrusted : SignatureState.SignedAndNotTrusted,
            SignatureStateReason.None, certificate);
    }

    /// <summary>
    /// Reads the digest of the SpcIndirectDataContent: SEQUENCE { data, DigestInfo SEQUENCE
    /// { AlgorithmIdentifier, OCTET STRING } }.
    /// </summary>
    private static bool TryReadDigest(byte[] content, out HashAlgorithmName algorithm, out byte[] digest)
    {
        algorithm = default;
        digest = null;
        try
        {
            var indirectData = new AsnReader(content, AsnEncodingRules.DER).ReadSequence();
            indirectData.ReadEncodedValue();
            var digestInfo = indirectData.ReadSequence();
            var algorithmIdentifier = digestInfo.ReadSequence();
            var oid = algorithmIdentifier.ReadObjectIdentifier();
            digest = digestInfo.ReadOctetString();
            algorithm = oid switch
            {
                "1.3.14.3.2.26" => HashAlgorithmName.SHA1,
                "2.16.840.1.101.3.4.2.1" => HashAlgorithmName.SHA256,
                "2.16.840.1.101.3.4.2.2" => HashAlgorithmName.SHA384,
                "2.16.840.1.101.3.4.2.3" => HashAlgorithmName.SHA512,
                _ => default
            };
            return algorithm != default;
        }
        catch (AsnContentException)
        {
            return false;
        }
    }
}
