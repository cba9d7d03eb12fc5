using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

using Evvovio.Core;

namespace Evvovio.CodeGeneration;

/// <summary>Describes a property.</summary>
public class PropertyDescriptor
{
    /// <summary>Initializes a new instance of the <see cref="PropertyDescriptor" /> class.</summary>
    /// <param name="propertyInfo">The property information.</param>
    public PropertyDescriptor(IReadOnlyList<PropertyInfo> propertyInfo)
    {
        // The path must hold at least one entry, because Property reads its last element.
        this.PropertyPath = ArgumentGuard.ThrowIfNullOrEmpty(propertyInfo, nameof(propertyInfo));
    }

    /// <summary>Gets or sets the name of the database column.</summary>
    /// <value>The name of the database column.</value>
    public string? ColumnName { get; set; }
    /// <summary>
    /// Free-form database type text; it is not validated here.
    /// </summary>
    public string? ColumnType { get; set; }

    /// <summary>Gets the <see cref="PropertyInfo" />.</summary>
    /// <value>The <see cref="PropertyInfo" />.</value>
    public PropertyInfo Property { get => this.PropertyPath[this.PropertyPath.Count - 1]; }

    /// <summary>
    /// Ordered from the root type outward; with a complex type the path has more than one entry,
    /// such as Address then Street.
    /// </summary>
    public IReadOnlyList<PropertyInfo> PropertyPath { get; set; }

    /// <summary>Gets or sets the <see cref="PropertyInfo" /> of the opposite end of the relation.</summary>
    /// <value>The <see cref="PropertyInfo" /> of the opposite end of the relation.</value>
    public PropertyInfo? BackReference { get; set; }

    /// <summary>Gets or sets the database level default value.</summary>
    /// <value>The database level default value.</value>
    public object? DefaultValue { get; set; }

    /// <summary>
    /// Kept apart from DefaultValue: this is SQL text for the database rather than a CLR value.
    /// </summary>
    public string? DefaultValueSql { get; set; }

    /// <summary>Gets or sets on delete behavior of the property</summary>
    /// <value>The on delete behavior.</value>
    public DeleteBehavior OnDelete { get; set; }

    /// <summary>
    /// Null unless an alternate key is set; ForeignKey lives on the parent type and PrimaryKey on
    /// the referenced type.
    /// </summary>
    public (PropertyInfo ForeignKey, PropertyInfo PrimaryKey)? AlternateForeignKey { get; set; }

    public ConversionDescription? Conversion { get; set; }
}
