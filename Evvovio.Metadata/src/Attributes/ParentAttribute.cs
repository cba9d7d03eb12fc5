using System;

namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// Marks the member that references the parent of an entity.
    /// </summary>
    public sealed class ParentAttribute : Attribute
    {
    }
}
