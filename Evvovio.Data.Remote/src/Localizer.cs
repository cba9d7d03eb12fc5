namespace Evvovio.Data.Remote
{
    using System;
    using System.CodeDom.Compiler;
    using Evvovio.Core.Localization;

    /// <summary>
    /// The internal localizer class. This is used to resolve the correct <see cref="ILocalizationService"/> (per assembly).
    /// </summary>
    [GeneratedCode("SampleCodeGenerator", "1.0.0.0")]
    internal sealed class Localizer
    {
        /// <summary>
        /// Lazy localizer object.
        /// </summary>
        private static readonly Lazy<ILocalizationService> LazyLocalizer = new Lazy<ILocalizationService>(() => LocalizationService.ForAssemblyOf<Localizer>(), true);

        /// <summary>
        /// Prevents a default instance of the <see cref="Localizer" /> class from being created.
        /// </summary>
        private Localizer()
        {
        }

        /// <summary>
        /// Gets the localization service for this assembly.
        /// </summary>
        /// <value>
        /// The localization service.
        /// </value>
        public static ILocalizationService Instance => LazyLocalizer.Value;
    }
}
