using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;
using Evvovio.Data;
using Evvovio.Metadata.Attributes;

namespace Evvovio.CodeGeneration;

/// <summary>
/// Non-generic base so builders for different entity types can be stored and enumerated together.
/// </summary>
public abstract class TypeDescriptionBuilder
{
    #region properties

    public abstract IEnumerable<IndexDescriptor> Indices { get; }

    public abstract IEnumerable<PropertyDescriptionBuilder> PropertyBuilders { get; }

    public string? DatabaseTableName { get; protected set; }

    #endregion properties

    /// <summary>
    /// Null means the type is not tied to a context; OfContext then includes it for every context.
    /// </summary>
    public Type? ContextType { get; set; }
}

/// <summary>Generic type to desribe a type.</summary>
/// <typeparam name="T">The type to describe.</typeparam>
public class TypeDescriptionBuilder<T> : TypeDescriptionBuilder
{
    #region static fields

    private static readonly ILocalizationService Localizer = Evvovio.CodeGeneration.Localizer.Instance;

    #endregion static fields

    #region fields

    /// <summary>
    /// The dictionary uses reference equality on the key sequences, so lookups first find an
    /// existing key with the same path to reuse its builder.
    /// </summary>
    private readonly Dictionary<IEnumerable<PropertyInfo>, PropertyDescriptionBuilder> propertyDescriptors = new();

    private readonly List<IndexDescriptor> indices = new();

    #endregion fields

    #region constructors

    /// <summary>Initializes a new instance of the <see cref="TypeDescriptionBuilder{T}" /> class.</summary>
    public TypeDescriptionBuilder()
    {
        // Runs in the constructor, so [Unique] indices always come before any added through
        // HasIndex.
        this.AddUniqueIndices();
    }

    #endregion constructors

    #region properties

    /// <inheritdoc />
    public override IEnumerable<PropertyDescriptionBuilder> PropertyBuilders => this.propertyDescriptors.Values;

    public override IEnumerable<IndexDescriptor> Indices => this.indices;

    #endregion properties

    #region public methods

    /// <summary>Describes a property of a type with a single non collection value.</summary>
    /// <typeparam name="TProperty">The type of the property.</typeparam>
    /// <param name="propertyExpression">The property expression.</param>
    /// <returns>The <see cref="PropertyDescriptionBuilder{T,TParent}" /> to describe the property.</returns>
    public PropertyDescriptionBuilder<TProperty, T> Property<TProperty>(Expression<Func<T, TProperty?>> propertyExpression)
    {
        return PropertyInternal<TProperty>(propertyExpression);
    }

    /// <summary>Describes a property of a type with a collection of values.</summary>
    /// <typeparam name="TProperty">The type of the property.</typeparam>
    /// <param name="propertyExpression">The property expression.</param>
    /// <returns>The <see cref="PropertyDescriptionBuilder{T,TParent}" /> to describe the property.</returns>
    public PropertyDescriptionBuilder<TProperty, T> Property<TProperty>(Expression<Func<T, ICollection<TProperty>>> propertyExpression)
    {
        return PropertyInternal<TProperty>(propertyExpression);
    }

    /// <summary>
    /// A separate overload is needed because the compiler does not pick the ICollection overload
    /// for an IList-typed property.
    /// </summary>
    public PropertyDescriptionBuilder<TProperty, T> Property<TProperty>(Expression<Func<T, IList<TProperty>>> propertyExpression)
    {
        return PropertyInternal<TProperty>(propertyExpression);
    }

    /// <summary>Describes an index of the database type.</summary>
    /// <typeparam name="TAccessor">The type of the property(ies) to create the index of.</typeparam>
    /// <param name="propertyExpression">The property expression to select a single property or an anonymous type to create a combined index.</param>
    /// <param name="indexName">Name of the index.</param>
    /// <param name="isUnique">Determines whether the index is unique or not.</param>
    /// <returns>The <see cref="TypeDescriptionBuilder{T}" />.</returns>
    /// <exception cref="ArgumentException">The index must be defined by one member or multiple member, for example x => x.Foo or x => new { x.Foo, x.Bar }.</exception>
    public TypeDescriptionBuilder<T> HasIndex<TAccessor>(Expression<Func<T, TAccessor>> propertyExpression, string? indexName = null, bool isUnique = false)
    {
        ArgumentGuard.ThrowIfNull(propertyExpression, nameof(propertyExpression));

        // Check if property is a simple property, or more complex
        switch (propertyExpression.Body)
        {
            case NewExpression newExpression:
                // An anonymous-type body such as x => new { x.Foo, x.Bar } becomes one composite
                // index with the columns in declaration order.
                indices.Add(new IndexDescriptor(indexName, isUnique, newExpression.Members.Cast<MemberInfo>().Select(x => x.Name).ToArray()));
                break;

            case MemberExpression memberExpression:
                indices.Add(new IndexDescriptor(indexName, isUnique, new[] { memberExpression.Member.Name }));
                break;

            default:
                // Nested member accesses such as x => x.A.B reach the MemberExpression case and
                // only the last name, B, is recorded.
                throw new ArgumentException(Localizer.Localize("The index must be defined by one member or multiple member, for example x => x.Foo or x => new { x.Foo, x.Bar }."), nameof(propertyExpression));
        }

        return this;
    }

    /// <summary>Describes the database table name of the type.</summary>
    /// <param name="tableName">Name of the database table.</param>
    /// <returns>The <see cref="TypeDescriptionBuilder{T}" />.</returns>
    public TypeDescriptionBuilder<T> ToTable(string tableName)
    {
        ArgumentGuard.ThrowIfNullOrEmpty(tableName, nameof(tableName));

        this.DatabaseTableName = tableName;
        return this;
    }

    public TypeDescriptionBuilder<T> ToContext<TContext>()
        where TContext : IDataContext
    {
        ContextType = typeof(TContext);
        return this;
    }

    #endregion public methods

    #region private static methods

    /// <summary>
    /// Recursing first yields the path from root to leaf; recursion stops at the lambda parameter,
    /// which is not a MemberExpression.
    /// </summary>
    private static IEnumerable<PropertyInfo> GetPropertyPath(Expression expression)
    {
        if (expression is MemberExpression memberExpression)
        {
            if (memberExpression.Expression != null)
            {
                foreach (var result in GetPropertyPath(memberExpression.Expression))
                {
                    yield return result;
                }
            }

            yield return (PropertyInfo)memberExpression.Member;
        }
    }

    #endregion private static methods

    #region private methods

    private PropertyDescriptionBuilder<TProperty, T> PropertyInternal<TProperty>(LambdaExpression propertyExpression)
    {
        ArgumentGuard.ThrowIfNull(propertyExpression, nameof(propertyExpression));

        var propertyPath = GetPropertyPath(propertyExpression.Body).ToList();

        // Every step after the first has to be declared on a [ComplexType] type; x =>
        // x.Customer.Name is rejected unless Customer's type is complex.
        if (propertyPath.Skip(1).Any(x => !x.DeclaringType.HasAttribute<ComplexTypeAttribute>()))
        {
            throw new ArgumentException(Localizer.Localize("Properties of referenced types cannot be configured. Only direct properties and properties of complex types can be configured."));
        }

        // The cast holds only while each path is configured with one TProperty.
        var existingKey = this.propertyDescriptors.Keys.FirstOrDefault(x => x.SequenceEqual(propertyPath));
        return (PropertyDescriptionBuilder<TProperty, T>)this.propertyDescriptors.GetOrAddValue(existingKey ?? propertyPath, () => new PropertyDescriptionBuilder<TProperty, T>(propertyPath));
    }

    private void AddUniqueIndices()
    {
        var indexDictionary = new Dictionary<string, List<string>>();
        foreach (var property in typeof(T).GetProperties())
        {
            // Attributes with ApplyToSchema false are skipped and yield no index.
            foreach (var uniqueAttribute in property.GetCustomAttributes<UniqueAttribute>().Where(x => x.ApplyToSchema))
            {
                if (string.IsNullOrEmpty(uniqueAttribute.Name))
                {
                    // An unnamed [Unique] makes a single-column index per property, even when
                    // several properties carry one.
                    this.indices.Add(new IndexDescriptor(null, true, new[] { property.Name }));
                }
                else
                {
                    // Properties sharing a Name are grouped into one composite unique index, in
                    // reflection order.
                    indexDictionary.GetOrAddValue(uniqueAttribute.Name).Add(property.Name);
                }
            }
        }

        foreach (var index in indexDictionary)
        {
            this.indices.Add(new IndexDescriptor(index.Key, true, index.Value.ToArray()));
        }
    }

    #endregion private methods
}
