#nullable enable

using System.CodeDom.Compiler;
using Evvovio.Core.Localization;

namespace Evvovio.BusinessModel.Localization
{
    [GeneratedCode("SampleCodeGenerator", "1.0.0.0")]
    internal sealed class Localizer
    {
        private Localizer()
        {
        }

        public static ILocalizationService Instance => LazyLocalizer.Value;
        
        private static readonly Lazy<ILocalizationService> LazyLocalizer = new Lazy<ILocalizationService>(() => LocalizationService.ForAssemblyOf<Localizer>(), true);
    }
}
