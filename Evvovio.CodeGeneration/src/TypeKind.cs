namespace Evvovio.CodeGeneration;

/// <summary>The kind of a described type.</summary>
public enum TypeKind
{
    Entity,
    ComplexType,
    View
}
