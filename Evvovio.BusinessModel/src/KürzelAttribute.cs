using Evvovio.Metadata.Attributes;

namespace Evvovio.BusinessModel;

/// <summary>
/// Specifies that a property is a foregin key to the key for an instance of <see cref="IKürzel"/> assigned to a specific Art.
/// </summary>
public sealed class KürzelAttribute : ReferencesAttribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="KürzelAttribute"/> class.
    /// </summary>
    /// <param name="kürzelArt">The Art of the <see cref="IKürzel"/>.</param>
    /// <param name="referencedProperty">The referenced member of the target entity.</param>
    public KürzelAttribute(string kürzelArt, string referencedProperty)
        : base(typeof(IKürzel), referencedProperty)
    {
        // The reference is filtered on IKürzel.Art, so only entries of the given Art can satisfy
        // it.
        FilterProperty = nameof(IKürzel.Art);
        FilterValue = kürzelArt;
    }
}
