using System;
using System.CodeDom.Compiler;
using Evvovio.Core.Localization;

namespace Evvovio.Authorization.Server;

[GeneratedCode("SampleCodeGenerator", "1.0.0.0")]
internal sealed class Localizer
{
    private Localizer()
    {
    }

    private static readonly Lazy<ILocalizationService> LazyLocalizer =
        new(() => LocalizationService.ForAssemblyOf<Localizer>(), isThreadSafe: true);

    public static ILocalizationService Instance
    {
        get => LazyLocalizer.Value;
    }
}
