using System;
using System.CodeDom.Compiler;
using System.Resources;
using Evvovio.Core.Localization;

namespace SeldaRen.Data.Localization
{
    [GeneratedCodeAttribute("SampleCodeGenerator", "1.0.0.0")]
    internal sealed class Localizer
    {
        private static readonly Lazy<ILocalizationService> LazyLocalizer =
            new Lazy<ILocalizationService>(() => LocalizationService.ForAssemblyOf<Localizer>(), true);

        private Localizer()
        {
        }

        public static ILocalizationService Instance => LazyLocalizer.Value;
    }
}
