namespace Evvovio.Data.TypeMapping;

/// <summary>
/// Maps the entity interfaces to the classes that store them.
/// </summary>
public interface ITypeMapping
{
    /// <summary>
    /// All mapped types (both interface and class).
    /// </summary>
    IEnumerable<Type> Types { get; }

    bool IsMappedType(Type type);

    Type GetConcreteType(Type type);

    Type GetConcreteType(string name);

    Type GetTypeByName(string name);

    Type GetInterfaceType(Type type);
}
