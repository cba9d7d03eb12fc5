#region Using directives

using System;

using Evvovio.Metadata.Attributes;

#endregion

namespace Evvovio.BusinessModel;

/// <summary>
/// One dispatch entry, identified through ItemId and ItemType rather than a typed reference.
/// </summary>
[Entity]
public interface IDataDispatchEntry
{
	int Id { get; }

	/// <summary>
	/// Parent entry id; null when the entry has none.
	/// </summary>
	int? ParentId { get; set; }

	/// <summary>
	/// Die ID des Eintrags, um den es in diesem Datensatz geht.
	/// </summary>
	int? ItemId { get; set; }

	/// <summary>
	/// Der Typ des Datensatzes, um den es in diesem Datensatz geht.
	/// </summary>
	[StringLength(100)]
	string ItemType { get; set; }

	/// <summary>
	/// Zeitstempel des Eintrags.
	/// </summary>
	DateTime? Timestamp { get; set; }

	/// <summary>
	/// Grund für den Verteilungsauftrag
	/// </summary>
	DataDispatcherReason? Reason { get; set; }

	/// <summary>
	/// Art des Eintrags.
	/// </summary>
	DataDispatcherItemArt? ItemArt { get; set; }

	/// <summary>
	/// Absender ist immer eine Datenbank.
	/// </summary>
	Guid? SenderId { get; set; }
}
