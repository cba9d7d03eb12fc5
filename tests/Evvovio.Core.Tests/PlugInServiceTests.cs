/*
 * Checks that PlugInService loads plug-ins from a PlugIns configuration section that points at
 * this test assembly. It keeps the plug-ins whose HasRequirement fits its process type, and those
 * with no requirement. Names listed in the section narrow the choice, and cancelling
 * AssemblyLoading adds no plug-ins. AddServices and UseServices are passed on to plug-ins that
 * implement IServiceProviderPlugIn.
 */
using Evvovio.PlugIns;
using Evvovio.PlugIns.Requirements;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Evvovio.Core.Tests;

[HasRequirement(ProcessType.Server)]
public class ServerPlugIn : IServiceProviderPlugIn
{
    public string Name => "Server";

    public string Description => "Only in the server";

    public IServiceProvider UsedProvider { get; private set; }

    public void AddServices(IServiceCollection services) => services.AddSingleton(this);

    public void UseServices(IServiceProvider serviceProvider) => UsedProvider = serviceProvider;
}

[HasRequirement(ProcessType.Client)]
public class ClientPlugIn : IPlugIn
{
    public string Name => "Client";

    public string Description => "Only in a client";
}

public class AnyProcessPlugIn : IPlugIn
{
    public string Name => "Any";

    public string Description => "In every process";
}

public class PlugInServiceTests
{
    private static IConfigurationSection Section(params string[] names)
    {
        // Only the file name of the test assembly is written, yet the loading event is expected to
        // report the assembly's full location.
        var settings = new Dictionary<string, string> { ["PlugIns:0:Path"] = Path.GetFileName(typeof(ServerPlugIn).Assembly.Location) };
        for (var i = 0; i < names.Length; i++)
        {
            // Each name becomes an indexed entry below the first plug-in entry, which is the array
            // form of configuration keys.
            settings[$"PlugIns:0:PlugIns:{i}"] = names[i];
        }

        return new ConfigurationBuilder().AddInMemoryCollection(settings).Build().GetSection("PlugIns");
    }

    [Fact]
    public void LoadsThePlugInsThatFitTheProcessAndHandsOnTheServices()
    {
        var service = new PlugInService(ProcessType.Server);
        var loading = new List<PlugInAssemblyLoadingEventArgs>();
        service.AssemblyLoading += (_, e) => loading.Add(e);

        service.LoadFromConfig(Section());
        var services = new ServiceCollection();
        service.AddServices(services);
        using var provider = services.BuildServiceProvider();
        service.UseServices(provider);

        Assert.Equal(typeof(ServerPlugIn).Assembly.Location, Assert.Single(loading).AssemblyPath);
        // ClientPlugIn requires the client process and is left out, while AnyProcessPlugIn has no
        // requirement and is kept. Order sorts the names, so the check does not depend on the load
        // order.
        Assert.Equal(new[] { "Any", "Server" }, service.PlugIns.Select(x => x.Name).Order());
        var server = service.PlugIns.OfType<ServerPlugIn>().Single();
        Assert.Same(server, provider.GetService<ServerPlugIn>());
        Assert.Same(provider, server.UsedProvider);
    }

    [Fact]
    public void NamesInTheSettingsChooseAmongThePlugIns()
    {
        var service = new PlugInService(ProcessType.Client);

        service.LoadFromConfig(Section(nameof(ClientPlugIn)));

        Assert.IsType<ClientPlugIn>(Assert.Single(service.PlugIns));
    }

    [Fact]
    public void ACancelledLoadAddsNoPlugIns()
    {
        var service = new PlugInService(ProcessType.Server);
        service.AssemblyLoading += (_, e) => e.Cancel = true;

        service.LoadFromConfig(Section());

        Assert.Empty(service.PlugIns);
    }
}
