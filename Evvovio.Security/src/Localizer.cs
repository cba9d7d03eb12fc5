using System.CodeDom.Compiler;
using Evvovio.Core.Localization;

namespace Evvovio.Security;

///<summary>
/// Provides localized strings.
///</summary>
[GeneratedCode("SampleCodeGenerator", "1.0.0.0")]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "SA1001:Commas should be spaced correctly", Justification = "False Warning")]
internal sealed class Localizer
{
    private Localizer()
    {
    }

    public static ILocalizationService Instance => LazyLocalizer.Value;

    private static readonly Lazy<ILocalizationService> LazyLocalizer = new Lazy<ILocalizationService>(() => LocalizationService.ForAssemblyOf<Localizer>(), true);
}
