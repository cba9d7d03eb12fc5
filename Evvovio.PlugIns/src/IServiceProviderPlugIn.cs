using System;
using Microsoft.Extensions.DependencyInjection;

namespace Evvovio.PlugIns;

/// <summary>
/// A plug-in that registers services and uses the built service provider.
/// </summary>
public interface IServiceProviderPlugIn : IPlugIn
{
    void AddServices(IServiceCollection services);

    void UseServices(IServiceProvider serviceProvider);
}
