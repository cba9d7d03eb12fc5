/*
 * Checks the Authenticode signatures of the running program and of other files, throwing a
 * CryptographicException with a localized message when a check fails. The constructor reads the
 * program assembly's signing certificate once and stores it with the configured SignatureOption,
 * and VerifyFile tests each file against both. HookPluginLoading routes every assembly the plug-in
 * service announces through VerifyFile until UnhookPluginLoading detaches the handler. Because
 * VerifyFile is marked Conditional("RELEASE"), every call to it, including those from
 * VerifyAssembly and the handler, is compiled in only when RELEASE is defined.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Evvovio.Core;
using Evvovio.Core.Localization;
using Evvovio.PlugIns;
using Microsoft.Security.Extensions;

namespace Evvovio.Signature
{
    public sealed class AuthenticodeSignature
    {

        /// <summary>
        /// Null when the program assembly is unsigned, in which case VerifyFile skips the
        /// program-match test.
        /// </summary>
        private readonly X509Certificate programmCertificate;
        private readonly SignatureOption signatureOption;
        private readonly ILocalizationService localizer;

        /// <summary>
        /// Only a corrupted program signature is rejected here; an unsigned or untrusted program is
        /// still accepted.
        /// </summary>
        public AuthenticodeSignature(Type programType, SignatureOption signatureOption)
        {
            ArgumentGuard.ThrowIfNull(programType, nameof(programType));

            localizer = LocalizationService.ForAssemblyOf(programType);

            using (FileStream fileStream = new FileStream(programType.Assembly.Location,
                FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                FileSignatureInfo fileSignatureInfo = FileSignatureInfo.GetFromFileStream(fileStream);
                programmCertificate = fileSignatureInfo.SigningCertificate;
                this.signatureOption = signatureOption;

                if (fileSignatureInfo.StateReason == SignatureStateReason.FileSignatureCorrupted)
                {
                    throw new CryptographicException(localizer.Localize("The program does not match the signature."));
                }
            }
        }

        public void VerifyAssembly(Type type, bool mustMatchProgram)
        {
            ArgumentGuard.ThrowIfNull(type, nameof(type));

            VerifyFile(type.Assembly.Location, mustMatchProgram);
        }

        /// <summary>
        /// With mustMatchProgram false and the option None, no file is opened. Otherwise the checks
        /// run in order (no certificate, corrupted signature, certificate mismatch, certificate
        /// differing from the program, then missing trust), and the first one that fails throws.
        /// </summary>
        [Conditional("RELEASE")]
        public void VerifyFile(string path, bool mustMatchProgram)
        {
            if (!mustMatchProgram && signatureOption == SignatureOption.None)
            {
                return;
            }

            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                FileSignatureInfo fileSignatureInfo = FileSignatureInfo.GetFromFileStream(fileStream);
                if (fileSignatureInfo.SigningCertificate == null)
                {
                    throw new CryptographicException(localizer.Localize("File '{0}' has no Signature", path));
                }

                if (fileSignatureInfo.StateReason == SignatureStateReason.FileSignatureCorrupted)
                {
                    throw new CryptographicException(localizer.Localize("File '{0}' does not match the certificate", path));
                }

                if (fileSignatureInfo.StateReason == SignatureStateReason.CertificateMisMatch)
                {
                    throw new CryptographicException(localizer.Localize(
                        "Certificate of file '{0}' does not match the signature", path));
                }

                if (mustMatchProgram && programmCertificate != null && !programmCertificate.Equals(fileSignatureInfo.SigningCertificate))
                {
                    throw new CryptographicException(
                        localizer.Localize(
                            "File '{0}' has a different certificate than the program.", path));
                }

                // Trust is required only under SignedAndTrusted, so under MatchesProgram a signed
                // but untrusted file passes.
                if (fileSignatureInfo.State != SignatureState.SignedAndTrusted &&
                    signatureOption == SignatureOption.SignedAndTrusted)
                {
                    throw new CryptographicException(localizer.Localize("File '{0}' has no trusted signature.", path));
                }
            }
        }

        public void HookPluginLoading(IPlugInService plugInService)
        {
            ArgumentGuard.ThrowIfNull(plugInService, nameof(plugInService));

            plugInService.AssemblyLoading += PlugInService_AssemblyLoading;
        }

        public void UnhookPluginLoading(IPlugInService plugInService)
        {
            ArgumentGuard.ThrowIfNull(plugInService, nameof(plugInService));

            plugInService.AssemblyLoading -= PlugInService_AssemblyLoading;
        }

        /// <summary>
        /// The program match is requested only under MatchesProgram; under None and with false
        /// passed, VerifyFile returns at once.
        /// </summary>
        private void PlugInService_AssemblyLoading(object sender, PlugInAssemblyLoadingEventArgs e)
        {
            VerifyFile(e.AssemblyPath, signatureOption == SignatureOption.MatchesProgram);
        }

    }
}
