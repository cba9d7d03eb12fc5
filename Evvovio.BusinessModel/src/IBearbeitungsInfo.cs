/*
 * Complex type recording who created and who last edited a record, and when. All four members are
 * read-only, and both user fields are Sachbearbeiter codes of at most three characters.
 */
using System;
using Evvovio.Metadata.Attributes;

namespace Evvovio.BusinessModel;

[ComplexType]
[TypeMetadata("Bearbeitungsinfos")]
public interface IBearbeitungsInfo
{
	[MemberMetadata("Erstellt von", IsReadonly = true)]
	[StringLength(3)]
	[Sachbearbeiter]
	string ErstelltVon { get; set; }

	[MemberMetadata("Erstellt am", IsReadonly = true)]
	DateTime? ErstelltAm { get; set; }

	[MemberMetadata("Bearbeitet von", IsReadonly = true)]
	[StringLength(3)]
	[Sachbearbeiter]
	string BearbeitetVon { get; set; }

	[MemberMetadata("Bearbeitet am", IsReadonly = true)]
	DateTime? BearbeitetAm { get; set; }
}
