/*
 * Base for builders that expose a DataContexts set and assemble a ModelDescription. Callers
 * register model callbacks through AddExternalModel. CreateModelDescription then works on one
 * shared builder: it applies the built-in Evvovio type mapping first, then those callbacks in
 * registration order, then each model extension plug-in from the plug-in service. Derived classes
 * can load a type by name from an assembly through CreateInstanceByName.
 */
using Evvovio.BusinessModel.Extensions;
using Evvovio.CodeGeneration;
using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;
using Evvovio.Core.Logging;
using Evvovio.PlugIns;
using Evvovio.Security;
using Evvovio.Security.Model;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Evvovio.BusinessModel;

public abstract class ContextBuilder
{
    private static readonly ILocalizationService Localizer = BusinessModel.Localization.Localizer.Instance;
    private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();

    private readonly IPlugInService plugInService;
    /// <summary>
    /// Callbacks run only when CreateModelDescription is called, so one added afterwards affects
    /// only descriptions built later.
    /// </summary>
    private readonly IList<Action<ModelDescriptionBuilder>> externalModels = new List<Action<ModelDescriptionBuilder>>();

    protected ContextBuilder(IPlugInService plugInService)
        => this.plugInService = plugInService;

    public abstract DataContexts DataContexts { get; }

    public void AddExternalModel(Action<ModelDescriptionBuilder> addExternalModel)
        => externalModels.Add(addExternalModel);

    /// <summary>
    /// Activator needs a public parameterless constructor on the type, and the cast throws if the
    /// created object is not a T.
    /// </summary>
    protected static T CreateInstanceByName<T>(Assembly assembly, string typeName)
    {
        ArgumentGuard.ThrowIfNull(assembly, nameof(assembly));

        var type = assembly.GetType(typeName);
        if (type == null)
        {
            throw new InvalidOperationException(Localizer.Localize("No class type '{0}' found.", typeName));
        }
        return (T)Activator.CreateInstance(type);
    }

    protected ModelDescription CreateModelDescription()
    {
        var modelDescriptionBuilder = new ModelDescriptionBuilder();
        modelDescriptionBuilder.MapEvvovioTypes();
        externalModels.ForEach(x => x(modelDescriptionBuilder));

        foreach (var modelExtensionPlugIn in plugInService.PlugIns.OfType<IModelExtensionPlugIn>())
        {
            Log.Debug("Applying IModelExtensionPlugIn \"{ModelExtensionPlugin}\" to extend models", modelExtensionPlugIn.Name);
            try
            {
                modelExtensionPlugIn.ExtendModel(modelDescriptionBuilder);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Error while applying model extensions from IModelExtensionPlugIn ({ModelExtensionPlugin})", modelExtensionPlugIn.GetPluginDetails());
                // Rethrowing ends the loop, so later plug-ins are not applied and no description
                // is built.
                throw;
            }
        }

        return modelDescriptionBuilder.BuildModelDescription();
    }
}
