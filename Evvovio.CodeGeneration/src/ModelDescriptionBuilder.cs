/*
 * Collects builders per interface through Type<T> and default column types per CLR type, then
 * turns them into a ModelDescription. BuildModelDescription first walks from the described
 * interfaces to every model interface reachable through [Extends] or stored properties. It makes
 * one TypeDescriptor per interface without [Extends] and folds each extending interface into the
 * descriptor of the type it extends. It then copies the described properties and indices onto
 * those descriptors and fills in default column types last, so column types set explicitly take
 * precedence. The build reads the current state, so types described after a build only appear in
 * later builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Evvovio.Core.Extensions;
using Evvovio.Metadata.Attributes;

namespace Evvovio.CodeGeneration;

/// <summary>Collects the description of the data model type by type and builds the <see cref="ModelDescription" />.</summary>
public class ModelDescriptionBuilder
{
    #region fields

    /// <summary>
    /// Keyed by the data interface given to Type&lt;T&gt;; its keys also seed the walk in
    /// CollectInterfaces.
    /// </summary>
    private readonly Dictionary<Type, TypeDescriptionBuilder> typeBuilders = new();

    /// <summary>
    /// Lookups strip Nullable&lt;T&gt; from the property type, so an entry for decimal covers both
    /// decimal and decimal? properties.
    /// </summary>
    private readonly Dictionary<Type, string> defaultColumnTypes = new();

    #endregion fields

    #region public methods

    /// <summary>Describes a type of the model; each call for the same type returns the same builder.</summary>
    /// <typeparam name="T">The data interface.</typeparam>
    /// <returns>The <see cref="TypeDescriptionBuilder{T}" />.</returns>
    public TypeDescriptionBuilder<T> Type<T>()
    {
        return (TypeDescriptionBuilder<T>)typeBuilders.GetOrAddValue(typeof(T), () => new TypeDescriptionBuilder<T>());
    }

    /// <summary>Sets the column type of all properties of type <typeparamref name="T" /> (or T?) that have no column type of their own.</summary>
    public void DefaultColumnTypeFor<T>(string columnType)
    {
        // The indexer assignment lets a repeated call replace the earlier column type instead of
        // throwing.
        defaultColumnTypes[typeof(T)] = columnType;
    }

    /// <summary>Builds the model description of the described types and of the model types they reference.</summary>
    public ModelDescription BuildModelDescription()
    {
        var interfaces = CollectInterfaces();
        var descriptors = new List<TypeDescriptor>();
        var descriptorsByInterface = new Dictionary<Type, TypeDescriptor>();

        foreach (var dataInterface in interfaces.Where(x => GetExtendedType(x) == null))
        {
            // Interfaces reached only through properties or [Extends] have no builder, so their
            // table name and context type stay null.
            var builder = typeBuilders.GetValueOrDefault(dataInterface);
            // The descriptor name drops the first character of the interface name, e.g. IPerson
            // becomes Person.
            var descriptor = new TypeDescriptor(dataInterface.Name[1..], GetKind(dataInterface), builder?.DatabaseTableName) { ContextType = builder?.ContextType };
            // The primary interface comes first; the generated class reads only declared properties, so the base interfaces are added too.
            descriptor.DataInterfaces.Add(dataInterface);
            descriptor.DataInterfaces.AddRange(dataInterface.GetInterfaces());
            descriptors.Add(descriptor);
            descriptorsByInterface.Add(dataInterface, descriptor);
        }

        // Runs after the first loop so the descriptor of the extended type already exists; the
        // extension's interfaces are appended after those of the primary interface, and the
        // extension maps to the same descriptor.
        foreach (var extension in interfaces.Where(x => GetExtendedType(x) != null))
        {
            var descriptor = descriptorsByInterface[GetExtendedType(extension)!];
            descriptor.DataInterfaces.Add(extension);
            descriptor.DataInterfaces.AddRange(extension.GetInterfaces());
            descriptorsByInterface.Add(extension, descriptor);
        }

        // Because an extending interface maps to the descriptor it extends, properties and indices
        // described on an extension land on the extended type's descriptor.
        foreach (var (dataInterface, builder) in typeBuilders)
        {
            var descriptor = descriptorsByInterface[dataInterface];
            foreach (var propertyBuilder in builder.PropertyBuilders)
            {
                descriptor.PropertyDescriptors.Add(new PropertyDescriptor(propertyBuilder.PropertyPath)
                {
                    ColumnName = propertyBuilder.ColumnName,
                    ColumnType = propertyBuilder.ColumnType,
                    BackReference = propertyBuilder.BackReference,
                    DefaultValue = propertyBuilder.DefaultValue,
                    DefaultValueSql = propertyBuilder.DefaultValueSql,
                    OnDelete = propertyBuilder.OnDeleteBehavior,
                    AlternateForeignKey = propertyBuilder.AlternateForeignKey,
                    Conversion = propertyBuilder.Conversion
                });
            }

            descriptor.Indices.AddRange(builder.Indices);
        }

        // Runs last so it sees the property descriptors added above and only fills gaps.
        descriptors.ForEach(AddDefaultColumnTypes);

        return new ModelDescription(descriptors, descriptorsByInterface);
    }

    #endregion public methods

    #region private static methods

    /// <summary>
    /// An interface counts as a model type when it carries any of the four model attributes,
    /// [Extends] included.
    /// </summary>
    private static bool IsModelType(Type type)
        => type.IsInterface && type.HasAnyAttribute(typeof(EntityAttribute), typeof(ComplexTypeAttribute), typeof(ViewAttribute), typeof(ExtendsAttribute));

    /// <summary>
    /// ComplexType is checked before View, so an interface with both attributes is a complex type;
    /// no attribute means Entity.
    /// </summary>
    private static TypeKind GetKind(Type dataInterface)
        => dataInterface.HasAttribute<ComplexTypeAttribute>() ? TypeKind.ComplexType
            : dataInterface.HasAttribute<ViewAttribute>() ? TypeKind.View
            : TypeKind.Entity;

    /// <summary>The type named by the [Extends] attribute, whose class the extending interface's properties join.</summary>
    private static Type? GetExtendedType(Type dataInterface)
        => dataInterface.GetCustomAttributesData().FirstOrDefault(x => x.AttributeType == typeof(ExtendsAttribute))?.ConstructorArguments[0].Value as Type;

    /// <summary>
    /// Only properties with no getter or an abstract getter count as stored, which skips interface
    /// properties with a default implementation; properties of base interfaces are included.
    /// </summary>
    private static IEnumerable<PropertyInfo> GetStoredProperties(Type dataInterface)
        => dataInterface.GetProperties().Concat(dataInterface.GetInterfaces().SelectMany(x => x.GetProperties()))
            .Where(x => x.GetMethod == null || x.GetMethod.IsAbstract);

    #endregion private static methods

    #region private methods

    /// <summary>The described interfaces, the types they extend, and all model types reachable through their properties.</summary>
    private List<Type> CollectInterfaces()
    {
        var result = new List<Type>();
        var pending = new Queue<Type>(typeBuilders.Keys);
        while (pending.Count > 0)
        {
            var dataInterface = pending.Dequeue();
            // The check keeps cycles, such as two entities referring to each other, from looping
            // forever and keeps the result free of duplicates.
            if (result.Contains(dataInterface))
            {
                continue;
            }

            result.Add(dataInterface);
            // The extended type is collected even when nothing describes it, so
            // BuildModelDescription can find its descriptor.
            if (GetExtendedType(dataInterface) is { } extendedType)
            {
                pending.Enqueue(extendedType);
            }

            foreach (var property in GetStoredProperties(dataInterface))
            {
                // For a generic collection the element type is checked, e.g. ICollection<IOrder>
                // yields IOrder; any other type is checked as it is.
                var type = property.PropertyType.IsGenericCollection() ? property.PropertyType.GetGenericArguments()[0] : property.PropertyType;
                if (IsModelType(type))
                {
                    pending.Enqueue(type);
                }
            }
        }

        return result;
    }

    private void AddDefaultColumnTypes(TypeDescriptor descriptor)
    {
        foreach (var property in descriptor.DataInterfaces.SelectMany(x => x.GetProperties()).Where(x => x.GetMethod == null || x.GetMethod.IsAbstract))
        {
            if (!defaultColumnTypes.TryGetValue(Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType, out var columnType))
            {
                continue;
            }

            // Only a descriptor for this exact property with a one-step path counts; descriptors
            // of nested paths get no default.
            var propertyDescriptor = descriptor.PropertyDescriptors.FirstOrDefault(x => x.PropertyPath.Count == 1 && x.Property == property);
            if (propertyDescriptor == null)
            {
                // A property with no described settings gets a descriptor of its own that carries
                // just the default column type.
                descriptor.PropertyDescriptors.Add(new PropertyDescriptor(new[] { property }) { ColumnType = columnType });
            }
            else
            {
                // ??= keeps a column type set through the property builder: an explicit "money"
                // stays, while a null takes the default.
                propertyDescriptor.ColumnType ??= columnType;
            }
        }
    }

    #endregion private methods
}
