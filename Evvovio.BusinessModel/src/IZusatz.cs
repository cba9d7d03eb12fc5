/*
 * Declares a generic entry without data rights: a table name, an optional table Id, an Art and an
 * unbounded string Wert.
 */
using Evvovio.Metadata.Attributes;
using Evvovio.Security;
using Evvovio.Security.Model;

namespace Evvovio.BusinessModel
{
    #region IZusatz
    [Entity]
    [HasNoDataRights]
    public interface IZusatz
    {
        int Id { get; }

        [StringLength(100)]
        string TabellenName { get; set; }

        int? TabellenId { get; set; }

        [StringLength(50)]
        string Art { get; set; }

        string Wert { get; set; }
    }
}
#endregion
