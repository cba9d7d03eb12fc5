/*
 * Dispatched entity forming a tree of DMS elements. Each element has an optional Parent, given by
 * both Parent and ParentId, and a Children collection. It also has a Type, a PartialPath of up to
 * 400 characters and an optional DocumentId.
 */
using System;
using System.Collections.Generic;

using Evvovio.Metadata.Attributes;
using Evvovio.Security;

namespace Evvovio.BusinessModel;

[Entity(IsDispatched = true)]
[TypeMetadata("DMSElement", IsVisible = false)]
[HasNoDataRights]
public interface IDmsElement
{
	[MemberMetadata("Id")]
	int Id { get; }

	[MemberMetadata("Parent")]
	[Parent]
	IDmsElement Parent { get; set; }

	int? ParentId { get; set; }

	[MemberMetadata("Type")]
	DmsElementType Type { get; set; }

	[StringLength(400)]
	[MemberMetadata("PartialPath")]
	string PartialPath { get; set; }

	[MemberMetadata("DocumentId")]
	int? DocumentId { get; set; }

	ICollection<IDmsElement> Children { get; }
}
