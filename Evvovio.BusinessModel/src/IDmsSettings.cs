/*
 * Cached entity for one DMS configuration keyed by a Guid. It holds assembly and description type
 * names, a DmsId, a document root and a display name. It also has a free Settings string, nullable
 * current, default and fallback flags, and numeric options including MaxFileNameLength.
 */
using System;

using Evvovio.Metadata.Attributes;
using Evvovio.Security;

namespace Evvovio.BusinessModel;

[Entity(IsCached = true)]
[TypeMetadata("DMS-Einstellungen")]
public interface IDmsSettings
{
	Guid Id { get; }

	[StringLength(100)]
	string Assembly { get; set; }

	[StringLength(100)]
	string DescriptionType { get; set; }

	DmsId DmsId { get; set; }

	[StringLength(255)]
	string DocumentRoot { get; set; }

	[StringLength(255)]
	string DisplayName { get; set; }

	string Settings { get; set; }

	bool? IsCurrent { get; set; }

	bool? IsDefault { get; set; }

	bool? IsFallback { get; set; }

	short DocsNameArt { get; set; }

	short WWPathOption { get; set; }

	bool? IgnoreSecurity { get; set; }

	bool? UseCausaFolder { get; set; }

	int MaxFileNameLength { get; set; }
}
