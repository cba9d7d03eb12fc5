using System;

namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// Marks a type that is read from a database view.
    /// </summary>
    public sealed class ViewAttribute : Attribute
    {
    }
}
