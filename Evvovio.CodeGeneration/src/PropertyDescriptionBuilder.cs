using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

using Evvovio.Core;
using Evvovio.Core.Localization;
using Evvovio.Core.Extensions;
using Evvovio.Metadata.Attributes;

namespace Evvovio.CodeGeneration;

/// <summary>Describes the properties of a generic type.</summary>
public class PropertyDescriptionBuilder<T, TParent> : PropertyDescriptionBuilder
{
    #region static fields

    private static readonly ILocalizationService Localizer = Evvovio.CodeGeneration.Localizer.Instance;

    #endregion static fields

    #region constructors

    /// <summary>Initializes a new instance of the <see cref="PropertyDescriptionBuilder{T, TParent}" /> class.</summary>
    /// <param name="propertyPath">The property path.</param>
    public PropertyDescriptionBuilder(IReadOnlyList<PropertyInfo> propertyPath)
        : base(propertyPath)
    { }

    #endregion constructors

    #region public methods

    /// <summary>Creates a reference from this property to the referenced type.</summary>
    /// <typeparam name="TProperty">The type of the property.</typeparam>
    /// <param name="propertyExpression">The property expression.</param>
    /// <returns>The <see cref="PropertyDescriptionBuilder{T, TParent}" />.</returns>
    public PropertyDescriptionBuilder<T, TParent> HasBackReference<TProperty>(Expression<Func<T, TProperty>> propertyExpression)
    {
        ArgumentGuard.ThrowIfNull(propertyExpression, nameof(propertyExpression));

        // Only a plain member access such as x => x.Foo is accepted; any other body shape, such as
        // a method call or conversion, fails the cast to MemberExpression, and a field fails the
        // cast to PropertyInfo.
        BackReference = (PropertyInfo)((MemberExpression)propertyExpression.Body).Member;
        return this;
    }

    /// <summary>Specifies the name of the column.</summary>
    /// <param name="columnName">Name of the column.</param>
    /// <returns>The <see cref="PropertyDescriptionBuilder{T, TParent}" />.</returns>
    public PropertyDescriptionBuilder<T, TParent> ToColumn(string columnName)
    {
        ColumnName = columnName;
        return this;
    }

    /// <summary>Specifies the type of the column.</summary>
    /// <param name="columnType">Type of the column.</param>
    /// <returns>The <see cref="PropertyDescriptionBuilder{T, TParent}" />.</returns>
    public PropertyDescriptionBuilder<T, TParent> HasColumnType(string columnType)
    {
        ColumnType = columnType;

        return this;
    }

    /// <summary>Specifies a foreign key for an alternative key.</summary>
    /// <typeparam name="TProperty">The type of the property.</typeparam>
    /// <param name="foreignKeyColumnExpression">The foreign key column expression.</param>
    /// <param name="principalKeyExpression">The principal key expression.</param>
    /// <returns>The <see cref="PropertyDescriptionBuilder{T, TParent}" />.</returns>
    public PropertyDescriptionBuilder<T, TParent> HasAlternateForeignKey<TProperty>(Expression<Func<TParent, TProperty>> foreignKeyColumnExpression, Expression<Func<T, TProperty>> principalKeyExpression)
    {
        ArgumentGuard.ThrowIfNull(foreignKeyColumnExpression, nameof(foreignKeyColumnExpression));
        ArgumentGuard.ThrowIfNull(principalKeyExpression, nameof(principalKeyExpression));

        // Both lambdas share TProperty, so the foreign key and the principal key are forced to
        // have the same type at compile time.
        var foreignProperty = (PropertyInfo)((MemberExpression)foreignKeyColumnExpression.Body).Member;
        var primaryProperty = (PropertyInfo)((MemberExpression)principalKeyExpression.Body).Member;

        this.AlternateForeignKey = (foreignProperty, primaryProperty);

        return this;
    }

    /// <summary>Specifies an default value for the property</summary>
    /// <typeparam name="TProperty">The type of the property.</typeparam>
    /// <param name="defaultValue">The default value.</param>
    /// <returns>The <see cref="PropertyDescriptionBuilder{T, TParent}" />.</returns>
    /// <exception cref="InvalidOperationException">Setting default values on navigation properties is not allowed.</exception>
    public PropertyDescriptionBuilder<T, TParent> HasDefaultValue(object? defaultValue)
    {
        // The last entry of the path is the configured property itself; earlier entries are the
        // complex-type properties leading to it.
        var prop = this.PropertyPath[this.PropertyPath.Count - 1];
        // A property ending in "Id" that has a sibling with the name minus "Id" on the same
        // declaring type is treated as a foreign key of a navigation; for example, CustomerId next
        // to Customer is rejected, while CustomerId without a Customer property is accepted.
        if (prop.Name.EndsWith("Id", StringComparison.Ordinal)
            && prop.DeclaringType!.GetProperty(prop.Name[..^2]) != null)
        {
            // The check runs before the assignment, so a rejected call leaves any earlier
            // DefaultValue unchanged.
            throw new InvalidOperationException(Localizer.Localize("Setting default values on navigation properties is not allowed."));
        }

        DefaultValue = defaultValue;

        return this;
    }

    /// <summary>Determines what happens to referenced entities upon deletion of a their parent.</summary>
    /// <param name="deleteBehavior">The delete behavior.</param>
    /// <returns>The <see cref="PropertyDescriptionBuilder{T, TParent}" />.</returns>
    public PropertyDescriptionBuilder<T, TParent> OnDelete(DeleteBehavior deleteBehavior)
    {
        OnDeleteBehavior = deleteBehavior;
        return this;
    }

    /// <summary>Identifies the property as being part of a many to many relationship.</summary>
    public PropertyDescriptionBuilder<T, TParent> IsManyToMany(string tableName, string columnName, string referenceColumnName)
    {
        ArgumentGuard.ThrowIfNullOrEmpty(tableName, nameof(tableName));
        ArgumentGuard.ThrowIfNullOrEmpty(columnName, nameof(columnName));
        ArgumentGuard.ThrowIfNullOrEmpty(referenceColumnName, nameof(referenceColumnName));

        // T here is the property type, so only collection-typed properties can be mapped through a
        // join table.
        if (!typeof(T).IsGenericCollection())
        {
            throw new InvalidOperationException($"Type '{typeof(T).Name}' is no generic collection and cannot be specified as many to many relationship.");
        }

        this.ManyToManyDescription = new ManyToManyDescription { TableName = tableName, FirstColumnName = columnName, SecondColumnName = referenceColumnName };
        return this;
    }

    public PropertyDescriptionBuilder<T, TParent> HasDefaultValueSql(string defaultValueSql)
    {
        this.DefaultValueSql = defaultValueSql;

        return this;
    }

    public PropertyDescriptionBuilder<T, TParent> HasConversion<TDatabaseType>(Expression<Func<T, TDatabaseType>> convertToExpression, Expression<Func<TDatabaseType, T>> convertFromExpression)
    {
        // Both directions are kept as expression trees rather than compiled delegates, so the
        // generator can inspect or emit them; they have to be exact inverses for values to
        // round-trip.
        Conversion = new ConversionDescription() { FromDatabase = convertFromExpression, ToDatabase = convertToExpression, DatabaseType = typeof(TDatabaseType), PropertyType = typeof(T) };

        return this;
    }

    #endregion public methods
}
