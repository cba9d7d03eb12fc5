namespace Evvovio.Core.ComponentModel;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

/// <inheritdoc />
/// <summary>
/// Indicates a type which is implemented as a proxy around some underlying type.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class BasedOnAttribute : Attribute
{
    /// <summary>
    /// Creates a new instance of a 'BasedOnAttribute'.
    /// </summary>
    /// <param name="type">The underlying type the type is proxied for.</param>
    public BasedOnAttribute(Type type)
    {
        ArgumentGuard.ThrowIfNull(type);

        this.BaseType = type;
    }

    /// <summary>
    /// Gets a type which represents the base type of the attribute type.
    /// </summary>
    public Type BaseType { get; }

    /// <summary>
    /// Checks whether a specific type defines a 'BasedOnAttribute'.
    /// </summary>
    /// <param name="type">The type to check.</param>
    /// <param name="baseType">Receives the type the underlying type is based on.</param>
    /// <returns>Indicates whether the type is based on another type.</returns>
    public static bool HasBaseType(Type type, [NotNullWhen(true)] out Type baseType)
    {
        ArgumentGuard.ThrowIfNull(type);

        // Only a BasedOnAttribute declared on the type or inherited from a base class is found.
        // Interfaces are not searched.
        BasedOnAttribute attribute = type.GetCustomAttribute<BasedOnAttribute>();
        baseType = attribute?.BaseType;

        return attribute != null;
    }
}
