using System;
using System.CodeDom.Compiler;
using Evvovio.Core.Localization;

namespace Evvovio.Data.Remote.AspNetCore
{
    [GeneratedCode("SampleCodeGenerator", "1.0.0.0")]
    internal sealed class Localizer
    {
        private static readonly Lazy<ILocalizationService> LazyLocalizer = new(() => LocalizationService.ForAssemblyOf<Localizer>());

        private Localizer() { }

        public static ILocalizationService Instance => LazyLocalizer.Value;
    }
}
