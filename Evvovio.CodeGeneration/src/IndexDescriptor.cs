/*
 * Immutable description of one database index: an optional custom name, whether it is unique, and
 * the property names it covers.
 */
using System.Collections.Generic;

namespace Evvovio.CodeGeneration;

/// <summary>Describes a database index of a type.</summary>
public class IndexDescriptor
{
    public IndexDescriptor(string? customName, bool isUnique, IReadOnlyList<string> properties)
    {
        CustomName = customName;
        IsUnique = isUnique;
        Properties = properties;
    }

    public string? CustomName { get; }

    public bool IsUnique { get; }

    public IReadOnlyList<string> Properties { get; }
}
