/*
 * Plug-in for server processes that exposes the CRUD and data dispatcher controllers through
 * ASP.NET Core. AddServices registers the dispatcher services and adds two assemblies as MVC
 * application parts, so their controllers are discovered. ConfigureApp then wires the dispatcher
 * into the app. RemoveCrudControllers is a separate static helper that takes those same two
 * assemblies out of a part manager again, matching them by name.
 */
using Evvovio.Core;
using Evvovio.Core.Logging;
using Evvovio.Data.Remote.AspNetCore;
using Evvovio.PlugIns;
using Evvovio.PlugIns.AspNetCore;
using Evvovio.PlugIns.Requirements;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SeldaRen.Data;

[HasRequirement(ProcessType.Server)]
public class CrudPlugIn : IServiceProviderPlugIn, IApplicationBuilderPlugIn
{
  private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();

  public string Name => "CRUD PlugIn";

  public string Description => "Stellt CRUD-Schnittstellen für die Clients zur Verfügung.";

  public static void RemoveCrudControllers(ApplicationPartManager partManager)
  {
    ArgumentGuard.ThrowIfNull(partManager);
    // A set of names, so if both types live in one assembly it is matched only once; parts are
    // compared by name, not by assembly instance.
    var assemblyNames = new HashSet<string> {Assembly.GetExecutingAssembly().GetName().Name, typeof(DataDispatcherController).Assembly.GetName().Name};
    // ToList takes a snapshot of the matches first, because removing from ApplicationParts while
    // still enumerating it would throw.
    var restApiAssemblies = partManager.ApplicationParts.Where(x => assemblyNames.Contains(x.Name)).ToList();
    foreach (var restApiAssembly in restApiAssemblies)
    {
      partManager.ApplicationParts.Remove(restApiAssembly);
    }
  }

  public void AddServices(IServiceCollection services)
  {
    Log.Debug("Add data dispatcher");
    services.AddDataDispatcher();

    services.AddMvc().AddApplicationPart(Assembly.GetExecutingAssembly()).AddApplicationPart(typeof(DataDispatcherController).Assembly);
  }

  public void ConfigureApp(IApplicationBuilder app)
  {
    app.UseDataDispatcher();
  }
  public void UseServices(IServiceProvider serviceProvider)
  {
  }
}
