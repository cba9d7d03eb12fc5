using System;
using System.Collections.Generic;
using System.Linq;
using Evvovio.Core;
using Evvovio.Data.Extensions;
using Serilog;
using Evvovio.Core.Localization;

namespace Evvovio.Data.TypeMapping;

/// <summary>
/// The interface class mapper is used to create map an interface to a concrete implementation of the interface (class).
/// </summary>
public class InterfaceClassMapper : ITypeMapping
{
  /// <summary>
  /// Names are short type names without namespace, so two types with the same name in different
  /// namespaces collide.
  /// </summary>
  private readonly Dictionary<Type, Type> interfaceToClass = new();
  private readonly Dictionary<string, Type> typeNameToClass = new();
  private readonly Dictionary<string, Type> typeNameToType = new();

  private readonly HashSet<Type> modelTypes = new();
  private static readonly ILocalizationService Localizer = Evvovio.Data.Localizer.Instance;

  /// <summary>
  /// All mapped types (both interface and class).
  /// </summary>
  public IEnumerable<Type> Types => modelTypes;

  /// <summary>
  /// Merges multiple mappers together into a new merged mapper.
  /// </summary>
  /// <param name="interfaceClassMappers">The interface class mappers to merge.</param>
  /// <returns>A InterfaceClassMapper containing all the interface class mappings of the given mappers.</returns>
  public static InterfaceClassMapper Merge(params InterfaceClassMapper[] interfaceClassMappers)
  {
    ArgumentGuard.ThrowIfNull(interfaceClassMappers, nameof(interfaceClassMappers));

    var result = new InterfaceClassMapper();

    foreach (var mapper in interfaceClassMappers)
    {
      // Mappings are re-registered in array order, so a conflicting interface across mappers
      // throws during the merge.
      foreach (var kvp in mapper.interfaceToClass)
      {
        result.RegisterMapping(kvp.Key, kvp.Value);
      }
    }
    return result;
  }

  /// <summary>
  /// Add a new mapping between an interface and a class.
  /// Multiple interfaces can be mapped to the same class.
  /// </summary>
  /// <param name="interfaceType">The interface to be mapped (should be an interface type, but not validated).</param>
  /// <param name="classType">The class that the interface will be mapped to.</param>
  /// <exception cref="ArgumentNullException">Thrown when either interfaceType or classType is null.</exception>
  /// <exception cref="ArgumentException">Thrown when the interface type is already mapped to a different type.</exception>
  public void RegisterMapping(Type interfaceType, Type classType)
  {
    ArgumentGuard.ThrowIfNull(interfaceType, nameof(interfaceType));
    ArgumentGuard.ThrowIfNull(classType, nameof(classType));

    // re-mapping same interface to class should do nothing
    if (interfaceToClass.TryGetValue(interfaceType, out var existingClassType) && existingClassType == classType)
    {
      return;
    }

    // Indexer assignment lets several interfaces share one class, while Add makes a repeated
    // interface name throw.
    typeNameToType[classType.Name] = classType;
    typeNameToType.Add(interfaceType.Name, interfaceType);

    interfaceToClass.Add(interfaceType, classType);
    typeNameToClass.Add(interfaceType.Name, classType);
    typeNameToClass[classType.Name] = classType;

    modelTypes.Add(interfaceType);
    modelTypes.Add(classType);
  }
  /// <summary>
  /// Checks if a specific type is already mapped.
  /// </summary>
  /// <param name="type">The type to check.</param>
  /// <returns>Whether or not the given type was already mapped.</returns>
  /// <exception cref="ArgumentNullException">Thrown when type is null.</exception>
  public bool IsMappedType(Type type)
  {
    ArgumentGuard.ThrowIfNull(type, nameof(type));

    return modelTypes.Contains(type);
  }

  /// <summary>
  /// Given a type, retrieve the type that should be used to retrieve data from the store.
  /// When given a interface type that is mapped, the class of the interface type will be returned.
  /// </summary>
  /// <param name="type">The type to return.</param>
  /// <returns>The type that should be used to retrieve data from the store.</returns>
  /// <exception cref="ArgumentNullException">Thrown when type is null.</exception>
  /// <exception cref="ArgumentException">When the type is not mapped or no class is found for the interface.</exception>
  public Type GetConcreteType(Type type)
  {
    ArgumentGuard.ThrowIfNull(type, nameof(type));

    if (!modelTypes.Contains(type))
    {
      throw new ArgumentException(Localizer.Localize("Type '{0}' is not mapped.", type.FullName));
    }

    // A mapped class, or an interface that is only listed as a type, is returned as given.
    if (!type.IsInterface)
    {
      return type;
    }

    if (!interfaceToClass.TryGetValue(type, out var classType))
    {
      throw new ArgumentException(Localizer.Localize("No class found for type '{0}'.", type.Name), nameof(type));
    }

    return classType;
  }

  /// <summary>
  /// Given the name of a type, retrieve the type that should be used to retrieve data from the store.
  /// When given the name of an interface type that is mapped, the class of the interface type will be returned.
  /// </summary>
  /// <param name="name">The name of the type to return.</param>
  /// <returns>The type that should be used to retrieve data from the store.</returns>
  /// <exception cref="ArgumentNullException">Thrown when name is null or empty.</exception>
  /// <exception cref="ArgumentException">When the type is not mapped.</exception>
  public Type GetConcreteType(string name)
  {
    ArgumentGuard.ThrowIfNullOrEmpty(name, nameof(name));

    if (!typeNameToClass.TryGetValue(name, out var classType))
    {
      throw new ArgumentException(Localizer.Localize("Type with name '{0}' is not mapped.", name), nameof(name));
    }

    return classType;
  }

  /// <summary>
  /// Given the name of a type, retrieve the type that has that name.
  /// </summary>
  /// <param name="name">The name of the type to return.</param>
  /// <returns>The type that has the given name.</returns>
  /// <exception cref="ArgumentNullException">Thrown when name is null or empty.</exception>
  /// <exception cref="KeyNotFoundException">When the type is not mapped.</exception>
  public Type GetTypeByName(string name)
  {
    ArgumentGuard.ThrowIfNullOrEmpty(name, nameof(name));

    return typeNameToType[name];
  }

  /// <summary>
  /// Give a concrete type, retrieve the interface type that it is mapped to.
  /// </summary>
  /// <param name="type">The concrete type to find for the interface type.</param>
  /// <returns>The type of the interface that the concrete type is mapped to, or the type itself when it is already an interface.</returns>
  /// <exception cref="ArgumentNullException">Thrown when type is null.</exception>
  /// <exception cref="KeyNotFoundException">When no interface is found for the type.</exception>
  public Type GetInterfaceType(Type type)
  {
    ArgumentGuard.ThrowIfNull(type, nameof(type));

    if (type.IsInterface)
    {
      return type;
    }

    // Relies on the naming convention that the interface name is the class name prefixed with "I",
    // so Client maps to IClient; any other name throws KeyNotFoundException.
    return typeNameToType["I" + type.Name];
  }
}
