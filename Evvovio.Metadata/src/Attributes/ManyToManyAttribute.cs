using System;

namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// Marks a collection that is a many-to-many relation.
    /// </summary>
    public sealed class ManyToManyAttribute : Attribute
    {
    }
}
