using System;
using System.CodeDom.Compiler;
using Evvovio.Core.Localization;

namespace Evvovio.Validation
  {
  /// <summary>
  /// Provides access to the core localization service.
  /// </summary>
  [GeneratedCode("SampleCodeGenerator", "1.0.0.0")]
  internal sealed class Localizer
    {
    /// <summary>  
    /// Initializes a new instance of the <see cref="Localizer"/> class.
    /// </summary>
    private Localizer()
      {
      }

    /// <summary> 
    /// Gets the core localization service instance.
    /// </summary>
    public static ILocalizationService Instance => LazyLocalizer.Value;

    private static readonly Lazy<ILocalizationService> LazyLocalizer = new Lazy<ILocalizationService>(
      () => LocalizationService.ForAssemblyOf<Localizer>());
    }
  }
