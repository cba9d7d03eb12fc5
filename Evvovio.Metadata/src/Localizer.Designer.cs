using System.CodeDom.Compiler;

namespace Evvovio.Metadata
{
    using System;
    using Evvovio.Core.Localization;

    /// <summary>
    /// Static container for a single LocalizationService for the current
    /// assembly. Usage:
    /// <code>
    /// string message = Localizer.Localize("the string to localize");
    /// </code>
    /// </summary>
    [GeneratedCode("SampleCodeGenerator", "1.0.0.0")]
    sealed internal class Localizer
    {
        #region Singleton code

        /// <summary>
        /// Prevents a default instance of the <see cref="Localizer"/> class from being created.
        /// </summary>
        private Localizer()
        {
        }

        /// <summary>
        /// <see cref="LocalizationService"/> instance to use.
        /// </summary>
        private static readonly Lazy<ILocalizationService> LazyLocalizer = new Lazy<ILocalizationService>(() => LocalizationService.ForAssemblyOf<Localizer>());

        /// <summary>
        /// Gets the instance of the <see cref="ILocalizationService"/> for the current assembly.
        /// </summary>
        public static ILocalizationService Instance => LazyLocalizer.Value;
        #endregion
    }
}
