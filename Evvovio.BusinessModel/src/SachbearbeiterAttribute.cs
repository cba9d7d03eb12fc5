/*
 * Marks a property as referencing ISachbearbeiter through its Kürzel, with no Art filter.
 */
using Evvovio.Metadata.Attributes;

namespace Evvovio.BusinessModel;

public sealed class SachbearbeiterAttribute : ReferencesAttribute
{
    public SachbearbeiterAttribute()
        : base(typeof(ISachbearbeiter), nameof(ISachbearbeiter.Kürzel))
    {
    }
}
