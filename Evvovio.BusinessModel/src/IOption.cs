/*
 * Stores one option as a Schlüssel of up to 16 characters, a Wert and a Bezeichnung of up to 255
 * characters each. The type carries HasNoDataRights with IsReadonly set to true.
 */
using Evvovio.Metadata.Attributes;
using Evvovio.Security;
using Evvovio.Core;

namespace Evvovio.BusinessModel
{
    [TypeMetadata("Option", PluralLabel="Optionen")]
    [Entity]
    [HasNoDataRights(IsReadonly=true)]
    public interface IOption
    {
        int Id { get; }

        [StringLength(16)]
        string Schlüssel { get; set; }

        [StringLength(255)]
        string Wert { get; set; }

        [StringLength(255)]
        string Bezeichnung { get; set; }
    }
}
