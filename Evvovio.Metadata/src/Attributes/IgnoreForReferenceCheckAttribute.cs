using System;

namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// Marks a member that the reference check skips.
    /// </summary>
    public sealed class IgnoreForReferenceCheckAttribute : Attribute
    {
    }
}
