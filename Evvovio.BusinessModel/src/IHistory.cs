/*
 * Entity for one history entry about an item: its kind, id, reason, Sachbearbeiter and time. It
 * also holds a raw byte reference and the fields that record a restore.
 */
#region Using directives

using System;
using Evvovio.Metadata.Attributes;

#endregion

namespace Evvovio.BusinessModel;

[Entity]
public interface IHistory
{
	[Required]
	int Id { get; }

	int? AktId { get; set; }
	DataDispatcherItemArt? ItemArt { get; set; }
	int? ItemId { get; set; }
	DataDispatcherReason? Reason { get; set; }
	[StringLength(3)]
	[Sachbearbeiter]
	string Sachbearbeiter { get; set; }
	DateTime? Timestamp { get; set; }
	byte[] ItemRef { get; set; }
	
	DateTime? WiederhergestelltAm { get; set; }
	int? WiederhergestelltAlsId { get; set; }
}
