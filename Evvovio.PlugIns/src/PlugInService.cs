using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Evvovio.Core;
using Evvovio.Core.Logging;
using Evvovio.PlugIns.Requirements;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace Evvovio.PlugIns;

/// <summary>
/// Loads the plug-ins named in the settings and hands the start-up steps on to them.
/// </summary>
public class PlugInService : IPlugInService
{
    #region Private data members

    private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();

    private readonly ProcessType processType;

    private readonly List<IPlugIn> plugIns = new();

    #endregion

    #region Constructors

    public PlugInService(ProcessType processType)
    {
        this.processType = processType;
    }

    #endregion

    #region Public properties

    public event EventHandler<PlugInAssemblyLoadingEventArgs> AssemblyLoading;

    public IEnumerable<IPlugIn> PlugIns => plugIns;

    #endregion

    #region Public methods

    /// <summary>
    /// Loads the assemblies that the section lists, each as <c>{ "Path": "SeldaRen.Data.dll", "PlugIns": [ "CrudPlugIn" ] }</c>.
    /// A relative path is taken from the program folder; without "PlugIns" every plug-in class of the assembly is created.
    /// </summary>
    public void LoadFromConfig(IConfigurationSection section)
    {
        ArgumentGuard.ThrowIfNull(section);

        foreach (var entry in section.GetChildren())
        {
            var path = Path.GetFullPath(entry["Path"], AppContext.BaseDirectory);
            var namesSection = entry.GetSection("PlugIns");
            var names = namesSection.Exists() ? namesSection.GetChildren().Select(x => x.Value).ToList() : null;

            LoadAssembly(path, names);
        }
    }

    public void SetConfiguration(IConfiguration configuration)
    {
        foreach (var plugIn in plugIns.OfType<IConfigurationPlugIn>())
        {
            plugIn.SetConfiguration(configuration);
        }
    }

    public void AddServices(IServiceCollection services)
    {
        foreach (var plugIn in plugIns.OfType<IServiceProviderPlugIn>())
        {
            plugIn.AddServices(services);
        }
    }

    public void UseServices(IServiceProvider serviceProvider)
    {
        foreach (var plugIn in plugIns.OfType<IServiceProviderPlugIn>())
        {
            plugIn.UseServices(serviceProvider);
        }
    }

    #endregion

    #region Private methods

    private void LoadAssembly(string path, IList<string> names)
    {
        var args = new PlugInAssemblyLoadingEventArgs { AssemblyPath = path, PlugInNames = names };
        // A handler blocks a load by setting Cancel or by throwing, which stops the start.
        AssemblyLoading?.Invoke(this, args);
        if (args.Cancel)
        {
            Log.Warning("Loading of plug-in assembly {path} was cancelled", path);
            return;
        }

        var assembly = Assembly.LoadFrom(path);
        var types = assembly.GetExportedTypes().Where(x => x.IsClass && !x.IsAbstract && typeof(IPlugIn).IsAssignableFrom(x));
        foreach (var type in types)
        {
            var requirement = type.GetCustomAttribute<HasRequirementAttribute>();
            if ((names != null && !names.Contains(type.Name)) || (requirement != null && requirement.ProcessType != processType))
            {
                continue;
            }

            var plugIn = (IPlugIn)Activator.CreateInstance(type);
            plugIns.Add(plugIn);
            Log.Information("Loaded plug-in {details}", plugIn.GetPluginDetails());
        }
    }

    #endregion
}
