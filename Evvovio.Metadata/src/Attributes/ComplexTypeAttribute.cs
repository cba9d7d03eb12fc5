using System;

namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// Marks a complex type, which is stored with the entity that owns it.
    /// </summary>
    public sealed class ComplexTypeAttribute : Attribute
    {
    }
}
