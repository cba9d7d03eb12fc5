/*
 * Cached entity whose default data right is Read. Each entry has a three-character Kürzel, German
 * and English names, three- and two-letter ISO codes, and a Patent Cooperation Treaty flag.
 */
using Evvovio.Security;
using Evvovio.Security.Model;
using Evvovio.Metadata.Attributes;

namespace Evvovio.BusinessModel;

[Entity(IsCached = true)]
[DefaultDataRights(DataAction.Read)]
public interface IInternational
{
	int Id { get; }

	[StringLength(3)]
	string Kürzel { get; set; }

	[StringLength(100)]
	string Name { get; set; }

	[StringLength(100)]
	string NameEnglisch { get; set; }

	[StringLength(3)]
	string Iso { get; set; }

	[StringLength(2)]
	string Iso2 { get; set; }

	bool? PatentCooperationTreaty { get; set; }
}
