namespace Evvovio.PlugIns.AspNetCore;

/// <summary>
/// A plug-in that serves a web application under <see cref="UrlPath"/>.
/// </summary>
public interface IWebAppPlugin : IPlugIn
{
  string UrlPath { get; }

  string DisplayName { get; }
}
