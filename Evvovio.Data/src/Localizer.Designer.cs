using Evvovio.Core.Localization;

namespace Evvovio.Data
{
    /// <summary>
    /// Gets the current localization service instance for this assembly.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("SampleCodeGenerator", "1.0.0.0")]
    internal sealed class Localizer
    {
        Localizer() { }

        public static ILocalizationService Instance { get { return LazyLocalizer.Value; } }

        private static readonly System.Lazy<ILocalizationService> LazyLocalizer
            = new(() => LocalizationService.ForAssemblyOf<Localizer>(), isThreadSafe: true);
    }
}
