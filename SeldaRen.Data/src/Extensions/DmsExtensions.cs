using System;
using Evvovio.BusinessModel.Extensions;

namespace SeldaRen.Data.Extensions;

/// <summary>
/// Extensions for the document management (DMS).
/// </summary>
public static class DmsExtensions
{
  /// <summary>
  /// Uses the DMS: document filters on DMS elements join their combined paths
  /// (view DMSElementCombinedPath).
  /// </summary>
  public static void UseDms(this IServiceProvider serviceProvider)
  {
    EvvovioContextExtensions.UseDmsView = true;
  }
}
