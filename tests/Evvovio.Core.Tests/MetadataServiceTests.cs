/*
 * Checks that MetadataService builds type and member metadata from the attributes on the IAkte and
 * IPerson interfaces. This covers labels localized through a LocalizationService, the entity and
 * owned flags, the member flags, and single versus collection references. The metadata for a
 * referenced type and for a property is expected to be the same instance that a direct lookup
 * returns.
 */
using System.Globalization;
using Evvovio.Core.Localization;
using Evvovio.Metadata;
using Evvovio.Metadata.Attributes;
using Xunit;

namespace Evvovio.Core.Tests;

[TypeMetadata("Akte", PluralLabel = "Akten"), Entity]
public interface IAkte
{
    [MemberMetadata("Nummer", IsReadonly = true), Required]
    string Nummer { get; set; }

    [MemberMetadata("Intern", IsVisible = false)]
    string Intern { get; set; }

    [MemberMetadata("Mandant"), Owner]
    IPerson Mandant { get; set; }

    [MemberMetadata("Beteiligte", IsOwner = true)]
    ICollection<IPerson> Beteiligte { get; set; }
}

[TypeMetadata("Person")]
public interface IPerson
{
    [MemberMetadata("Name")]
    string Name { get; set; }
}

public class MetadataServiceTests
{
    [Fact]
    public void LabelsAndFlagsComeFromTheAttributes()
    {
        var service = new MetadataService(new LocalizationService());
        // Only IAkte is added, yet metadata for IPerson is still expected as the type of Mandant.
        service.AddTypes(new[] { typeof(IAkte) });

        var akte = service.GetMetadata(typeof(IAkte));
        var member = akte.Members.ToDictionary(x => x.Name);

        // The label has a translation by key in the de resource file; elsewhere the attribute text is used.
        Assert.Equal(("Akt", "Akte", "Akten"), (akte.Label.Localize(new CultureInfo("de")), akte.Label.Localize(new CultureInfo("fr")), akte.PluralLabel.Localize(new CultureInfo("de"))));
        Assert.True(akte.IsEntity);
        Assert.True(akte.IsOwned);
        // Nummer sets no IsVisible, so it is visible by default, and Required gives IsRequired.
        Assert.Equal((true, true, true), (member["Nummer"].IsReadonly, member["Nummer"].IsRequired, member["Nummer"].IsVisible));
        Assert.False(member["Intern"].IsVisible);
        Assert.Equal(ReferenceType.Single, member["Mandant"].ReferenceType);
        Assert.Same(service.GetMetadata(typeof(IPerson)), member["Mandant"].MemberTypeMetadata);
        Assert.Equal((ReferenceType.Multiple, true), (member["Beteiligte"].ReferenceType, member["Beteiligte"].IsOwner));
        Assert.Same(member["Nummer"], service.GetMetadata(typeof(IAkte).GetProperty("Nummer")));
    }
}
