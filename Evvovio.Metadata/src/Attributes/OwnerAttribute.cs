using System;

namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// Marks the member that references the owner of an entity.
    /// </summary>
    public sealed class OwnerAttribute : Attribute
    {
    }
}
