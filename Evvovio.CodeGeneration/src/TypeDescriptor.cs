using System;
using System.Collections.Generic;

namespace Evvovio.CodeGeneration;

/// <summary>This class describes a type of a data model.</summary>
public class TypeDescriptor
{
    #region fields

    private readonly List<IndexDescriptor> indices = new();

    #endregion fields

    #region properties

    /// <summary>Gets the type descriptors for non complex properties in this instance.</summary>
    /// <value>The type descriptors for non complex properties.</value>
    public ICollection<PropertyDescriptor> PropertyDescriptors { get; } = new HashSet<PropertyDescriptor>();

    /// <summary>Gets the optional data interfaces of the instance.</summary>
    /// <value>The data interfaces of the instance.</value>
    public ICollection<Type> DataInterfaces { get; } = new HashSet<Type>();

    #endregion properties

    #region constructors

    /// <summary>Initializes a new instance of the <see cref="TypeDescriptor" /> class.</summary>
    /// <param name="name">The name.</param>
    /// <param name="kind">The kind.</param>
    /// <param name="databaseName">Optional name of the database.</param>
    public TypeDescriptor(string name, TypeKind kind, string? databaseName = null)
    {
        this.Name = name;
        this.Kind = kind;
        // Without a database name, the type name is used for the table.
        this.DatabaseName = databaseName ?? name;
    }

    #endregion constructors

    #region public properties

    public string Name { get; }

    public TypeKind Kind { get; }

    public string DatabaseName { get; }

    public Type? ContextType { get; set; }

    public IList<IndexDescriptor> Indices => this.indices;

    public TypeDescriptor? BaseType { get; set; }

    #endregion public properties

    #region public methods

    /// <summary>
    /// Identity is by Name alone, so two descriptors with the same name but a different kind or
    /// database name count as equal, and HashSets keep only one of them.
    /// </summary>
    public override bool Equals(object? obj)
    {
        return obj is TypeDescriptor descriptor && descriptor.Name == this.Name;
    }

    public override int GetHashCode()
    {
        // Ordinal hashing agrees with the ordinal == used in Equals.
        return this.Name.GetHashCode(StringComparison.Ordinal);
    }

    #endregion public methods
}
