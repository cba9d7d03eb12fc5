/*
 * Entity contract for a group with a hidden Id, two names of up to 32 characters, a system flag
 * and its members, readable by default under data rights.
 */
using Evvovio.BusinessModel.Extensions;
using Evvovio.Metadata.Attributes;
using Evvovio.Security;
using Evvovio.Security.Model;
using System.Collections.Generic;

namespace Evvovio.BusinessModel;

[Entity]
[DefaultDataRights(DataAction.Read)]
[TypeMetadata("Sachbearbeitergruppe")]
public interface ISachbearbeiterGruppe
{
    [MemberMetadata("Id", IsVisible = false)]
    int Id { get; }

    [MemberMetadata("Name")]
    [StringLength(32)]
    string Name { get; set; }

    /// <summary>
    /// Shares the metadata label "Name" and the 32-character limit with Name.
    /// </summary>
    [MemberMetadata("Name")]
    [StringLength(32)]
    string Name1 { get; set; }

    /// <summary>
    /// A nullable int rather than a bool, so null is a distinct third state.
    /// </summary>
    [MemberMetadata("SystemGruppe")]
    int? IstSystemGruppe { get; set; }

    [MemberMetadata("Mitglieder")]
    ICollection<ISachbearbeiterGruppenMitglied> Mitglieder { get; }

    /// <summary>
    /// Nicht zu verwechseln <see cref="Name"/> und <see cref="Name1"/> Sprachspezifisch, abhängig von der UI-Culture.
    /// </summary>
    string NameForCurrentUICulture => this.GetNameForCurrentUiCulture();
}
