/*
 * Entity holding extra data for an IAkt, which is marked [Owner]: a fee text, three multiline memo
 * fields, and several unlabelled string settings without a length limit.
 */
using Evvovio.Metadata.Attributes;

namespace Evvovio.BusinessModel;

[Entity]
[TypeMetadata("AktZusatz")]
public interface IAktZusatz
{
	int Id { get; }

	[Owner]
	IAkt Akt { get; set; }

	/// <summary>
	/// Unlike AktId on IBetreibung, IDokument and IForderung, this AktId is not nullable.
	/// </summary>
	int AktId { get; set; }

	[MemberMetadata("Honorartext")]
	string HonorarText { get; set; }

	string HonorarManagerEinstellungen { get; set; }

	[MemberMetadata("Memo1")]
	[StringFormat(StringFormat.Mutilline)]
	string Memo1 { get; set; }

	[MemberMetadata("Memo2")]
	[StringFormat(StringFormat.Mutilline)]
	string Memo2 { get; set; }

	[MemberMetadata("Memo3")]
	[StringFormat(StringFormat.Mutilline)]
	string Memo3 { get; set; }

	string FreieFelderVorlagen { get; set; }

	string RabattstaffelLaufend { get; set; }

	string RabattstaffelPeriode { get; set; }
}
