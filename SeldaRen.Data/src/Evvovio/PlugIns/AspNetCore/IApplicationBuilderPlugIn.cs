using Microsoft.AspNetCore.Builder;

namespace Evvovio.PlugIns.AspNetCore;

/// <summary>
/// A plug-in that adds to the ASP.NET Core request pipeline.
/// </summary>
public interface IApplicationBuilderPlugIn : IPlugIn
{
  void ConfigureApp(IApplicationBuilder app);
}
