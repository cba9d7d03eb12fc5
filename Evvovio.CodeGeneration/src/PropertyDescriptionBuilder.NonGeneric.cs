/*
 * Mutable record of everything described for one property, addressed by its property path from the
 * data interface; BuildModelDescription copies most of these values into a PropertyDescriptor.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Evvovio.CodeGeneration;

/// <summary>
/// Non-generic base of <see cref="PropertyDescriptionBuilder{T, TParent}" />; holds what was described for a property.
/// </summary>
public class PropertyDescriptionBuilder
{
    public PropertyDescriptionBuilder(IReadOnlyList<PropertyInfo> propertyPath)
    {
        PropertyPath = propertyPath;
    }

    public IReadOnlyList<PropertyInfo> PropertyPath { get; }

    public string? ColumnName { get; set; }

    public string? ColumnType { get; set; }

    public PropertyInfo? BackReference { get; set; }

    public object? DefaultValue { get; set; }

    public string? DefaultValueSql { get; set; }

    public DeleteBehavior OnDeleteBehavior { get; set; }

    /// <summary>
    /// The foreign key property on this side paired with the key property it refers to.
    /// </summary>
    public (PropertyInfo ForeignKey, PropertyInfo PrimaryKey)? AlternateForeignKey { get; set; }

    public ManyToManyDescription? ManyToManyDescription { get; set; }

    public ConversionDescription? Conversion { get; set; }
}
