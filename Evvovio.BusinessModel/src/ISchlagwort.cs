#pragma warning disable 1591

namespace Evvovio.BusinessModel
{
    using Evvovio.Metadata.Attributes;

    /// <summary>
    /// Der Datentyp für ein Schlagwort.
    /// </summary>
    public interface ISchlagwort
    {
        /// <summary>
        /// Gets die ID dieses Schlagwortes.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Gets or sets das Schlagwort.
        /// </summary>
        string Schlagwort { get; set; }

        /// <summary>
        /// Gets or sets wenn dies eine DMS-ID ist, ist dies der Feldname des empfangenden Feldes.
        /// </summary>
        [StringLength(50)]
        string Feldname { get; set; }
    }
}
