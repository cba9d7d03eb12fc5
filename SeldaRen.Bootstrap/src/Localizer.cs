namespace SeldaRen.Bootstrap;

using Evvovio.Core.Localization;
using System.CodeDom.Compiler;

[GeneratedCode("SampleCodeGenerator", "1.0.0.0")]
internal sealed class Localizer
{
    private static readonly Lazy<ILocalizationService> LazyLocalizer = new(() =>
        {
            return LocalizationService.ForAssemblyOf<Localizer>();
        },
        isThreadSafe: true);

    private Localizer()
    {
    }

    public static ILocalizationService Instance => LazyLocalizer.Value;
}
