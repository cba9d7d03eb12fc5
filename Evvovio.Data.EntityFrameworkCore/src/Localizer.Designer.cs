using Evvovio.Core.Localization;

namespace Evvovio.Data.EntityFrameworkCore
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("SampleCodeGenerator", "1.0.0.0")]
    internal sealed class Localizer
    {
        private Localizer()
        {
        }

        public static ILocalizationService Instance => LazyLocalizer.Value;

        private static readonly Lazy<ILocalizationService> LazyLocalizer = new(() => LocalizationService.ForAssemblyOf<Localizer>(), isThreadSafe: true);
    }
}
