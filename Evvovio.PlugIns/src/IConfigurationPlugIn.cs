using Microsoft.Extensions.Configuration;

namespace Evvovio.PlugIns;

/// <summary>
/// A plug-in that receives the configuration of the program.
/// </summary>
public interface IConfigurationPlugIn : IPlugIn
{
    void SetConfiguration(IConfiguration configuration);
}
