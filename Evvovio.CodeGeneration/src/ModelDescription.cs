using System;
using System.Collections.Generic;
using System.Linq;

using Evvovio.Core;
using Evvovio.Core.Extensions;

namespace Evvovio.CodeGeneration;

/// <summary>The description of a data model, built by <see cref="ModelDescriptionBuilder" />.</summary>
public class ModelDescription
{
    private readonly IReadOnlyDictionary<Type, TypeDescriptor> descriptorsByInterface;

    /// <summary>Initializes a new instance of the <see cref="ModelDescription" /> class.</summary>
    /// <param name="typeDescriptors">The type descriptors.</param>
    /// <param name="descriptorsByInterface">The descriptor of each model interface (primary and extending interfaces).</param>
    public ModelDescription(IReadOnlyList<TypeDescriptor> typeDescriptors, IReadOnlyDictionary<Type, TypeDescriptor> descriptorsByInterface)
    {
        TypeDescriptors = ArgumentGuard.ThrowIfNull(typeDescriptors, nameof(typeDescriptors));
        this.descriptorsByInterface = ArgumentGuard.ThrowIfNull(descriptorsByInterface, nameof(descriptorsByInterface));
        EntityInterfaces = new HashSet<Type>(InterfacesOf(TypeKind.Entity));
        ComplexTypeInterfaces = new HashSet<Type>(InterfacesOf(TypeKind.ComplexType));
    }

    public IEnumerable<TypeDescriptor> TypeDescriptors { get; }

    public IEnumerable<TypeDescriptor> EntityDescriptors => TypeDescriptors.Where(x => x.Kind == TypeKind.Entity);

    public IEnumerable<TypeDescriptor> ComplexTypeDescriptors => TypeDescriptors.Where(x => x.Kind == TypeKind.ComplexType);

    public IEnumerable<TypeDescriptor> ViewDescriptors => TypeDescriptors.Where(x => x.Kind == TypeKind.View);

    /// <summary>The interfaces of entities, including the extending interfaces.</summary>
    public ICollection<Type> EntityInterfaces { get; }

    public ICollection<Type> ComplexTypeInterfaces { get; }

    public IEnumerable<Type> AllInterfaces => descriptorsByInterface.Keys;

    /// <summary>Gets the descriptor of the type that implements the interface.</summary>
    /// <exception cref="InvalidOperationException">The interface is not part of the model.</exception>
    public TypeDescriptor GetTypeDescriptor(Type dataInterface)
    {
        ArgumentGuard.ThrowIfNull(dataInterface, nameof(dataInterface));

        return descriptorsByInterface.TryGetValue(dataInterface, out var descriptor)
            ? descriptor
            : throw new InvalidOperationException(Localizer.Instance.Localize("Type '{0}' is not part of the model.", dataInterface.FullName));
    }

    /// <summary>
    /// Gets the names of the navigation properties of an entity: the properties whose type is an entity or a
    /// collection of entities.
    /// </summary>
    public ISet<string> GetNavigationNames(TypeDescriptor descriptor)
        => descriptor.DataInterfaces.SelectMany(x => x.GetProperties())
            .Where(x => EntityInterfaces.Contains(x.PropertyType)
                || (x.PropertyType.IsGenericCollection() && EntityInterfaces.Contains(x.PropertyType.GetGenericArguments()[0])))
            .Select(x => x.Name)
            .ToHashSet();

    private IEnumerable<Type> InterfacesOf(TypeKind kind)
        => descriptorsByInterface.Where(x => x.Value.Kind == kind).Select(x => x.Key);
}
