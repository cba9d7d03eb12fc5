using System;
using System.Collections.Generic;
using System.Linq;

using Evvovio.Core;

namespace Evvovio.CodeGeneration;

/// <summary>Extensions for <see cref="TypeDescriptor" />.</summary>
public static class TypeDescriptorExtensions
{
    /// <summary>Filters a sequence of the descriptors for a specified context.</summary>
    /// <param name="typeDescriptors">The type descriptors.</param>
    /// <param name="contextType">Type of the context.</param>
    /// <returns>A sequence containing only types belonging to the specified context.</returns>
    public static IEnumerable<TypeDescriptor> OfContext(this IEnumerable<TypeDescriptor> typeDescriptors, Type contextType)
    {
        ArgumentGuard.ThrowIfNull(typeDescriptors, nameof(typeDescriptors));

        // Descriptors without a context are shared and appear for every context type; the match is
        // exact, so a derived context type does not match.
        return typeDescriptors.Where(x => x.ContextType == null || x.ContextType == contextType);
    }
}
