namespace Evvovio.Core.Localization;

/// <summary>
/// Creates or returns the <see cref="ILocalizationService"/> of an assembly.
/// </summary>
public interface ILocalizationServiceFactory
{
    ILocalizationService ForAssemblyOf<T>();

    ILocalizationService ForAssemblyOf(Type typeInAssembly);

    ILocalizationService ForAssemblyOf(object classInAssembly);
}
