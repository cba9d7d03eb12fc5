using System;

namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// Marks a reference whose loading is subject to the rights of the user.
    /// </summary>
    public sealed class SecurityAwareReferenceAttribute : Attribute
    {
    }
}
