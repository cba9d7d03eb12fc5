/*
 * Entity with contract data for one IDokument, which is marked [Owner] and referenced by a
 * non-nullable DokumentId. It holds start, end and notice dates, and a contract term counted in
 * days.
 */
using System;

using Evvovio.Metadata.Attributes;
using Evvovio.Validation;

namespace Evvovio.BusinessModel;

[Entity]
[TypeMetadata("Dokument Zusatz", PluralLabel="Dokument Zusätze")]
public interface IDokumentZusatz
{
	[MemberMetadata("Id", IsVisible = false)]
	int Id { get; }

	[MemberMetadata("Dokument Zähler", IsVisible = false)]
	int DokumentId { get; set; }

	[Owner]
	[MemberMetadata("Dokument")]
	IDokument Dokument { get; set; }

	[MemberMetadata("Vertragsbeginn")]
	DateTime? Vertragsbeginn { get; set; }

	[MemberMetadata("Vertragsende")]
	DateTime? Vertragsende { get; set; }

	[MemberMetadata("Kündigungsstichtag")]
	DateTime? Kündigungsstichtag { get; set; }

	[MemberMetadata("Vertragslaufzeit")]
	int? VertragslaufzeitInTagen { get; set; }
}
