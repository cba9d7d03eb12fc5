namespace Evvovio.Data.TypeMapping;

/// <summary>
/// Something that knows the type mapping it works with.
/// </summary>
public interface ITypeMappingProvider
{
    ITypeMapping TypeMapping { get; }
}
