using System.CodeDom.Compiler;
using System;
namespace Evvovio.License
{
    [GeneratedCode("SampleCodeGenerator","1.0.0.0")]
    internal sealed class Localizer
    {
        private Localizer() {}

        public static Evvovio.Core.Localization.ILocalizationService Instance => LazyLocalizer.Value;

        private static readonly Lazy<Evvovio.Core.Localization.ILocalizationService> LazyLocalizer =
            new Lazy<Evvovio.Core.Localization.ILocalizationService>(
            () => Evvovio.Core.Localization.LocalizationService.ForAssemblyOf<Localizer>(), true);
    }
}
