namespace Evvovio.UI.Wpf.Localization;
using System;
using System.CodeDom.Compiler;
using System.Resources;
using Core.Localization;

[GeneratedCode("SampleCodeGenerator", "1.0.0.0")]
internal sealed class Localizer
{
    private Localizer()
    {

    }

    public static ILocalizationService Instance => LazyLocalizer.Value;

    private static readonly   Lazy<ILocalizationService> LazyLocalizer = new(LocalizationService.ForAssemblyOf<Localizer>);
}
