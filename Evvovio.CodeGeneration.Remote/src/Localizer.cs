using System;
using System.CodeDom.Compiler;
using Evvovio.Core.Localization;

namespace Evvovio.CodeGeneration.Remote
{
    [GeneratedCode("SampleCodeGenerator", "1.0.0.0")]
    internal sealed class Localizer
    {
        public static ILocalizationService Instance => LazyLocalizer.Value;

        private static readonly Lazy<ILocalizationService> LazyLocalizer =
            new Lazy<ILocalizationService>(() => LocalizationService.ForAssemblyOf<Localizer>(), true);

        private Localizer()
        {
        }
    }
}
