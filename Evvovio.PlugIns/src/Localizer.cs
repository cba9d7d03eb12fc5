using System;
using System.CodeDom.Compiler;
using Evvovio.Core.Localization;

namespace Evvovio.PlugIns;

[GeneratedCode("SampleCodeGenerator", "1.0.0.0")]
internal sealed class Localizer
{
    #region Public properties

    public static ILocalizationService Instance => LazyLocalizer.Value;

    #endregion

    #region Private methods

    private Localizer()
    {
    }

    #endregion

    #region Private data members

    private static readonly Lazy<ILocalizationService> LazyLocalizer = new(() =>
    {
        return LocalizationService.ForAssemblyOf<Localizer>();
    }, isThreadSafe: true);

    #endregion
}
