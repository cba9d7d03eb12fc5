using System.Linq;
using Microsoft.AspNetCore.Builder;

namespace Evvovio.PlugIns.AspNetCore;

public static class PlugInServiceExtensions
{
  /// <summary>
  /// Hands the request pipeline on to the loaded plug-ins that add to it.
  /// </summary>
  public static void ConfigureApp(this IPlugInService plugInService, IApplicationBuilder app)
  {
    foreach (var plugIn in plugInService.PlugIns.OfType<IApplicationBuilderPlugIn>())
    {
      plugIn.ConfigureApp(app);
    }
  }
}
