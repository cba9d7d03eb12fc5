namespace Evvovio.Signature
{
    /// <summary>
    /// How plug-in files are checked by <see cref="AuthenticodeSignature"/>.
    /// </summary>
    public enum SignatureOption
    {
        /// <summary>No check.</summary>
        None = 0,

        /// <summary>The file must be signed with the program's certificate.</summary>
        MatchesProgram,

        /// <summary>The file must carry a valid and trusted signature.</summary>
        SignedAndTrusted,
    }
}
