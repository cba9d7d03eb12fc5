/*
 * Registers and activates the WPF layer's services. AddWpfServices and the view-model scanners
 * fill the collection before the provider is built. UseWpfServices must then run on the built
 * provider to register the message box view and pass the metadata service to MetadataExtension.
 * TryAdd keeps any registration the application made earlier.
 */
namespace Evvovio.UI.Wpf.Extensions;

using System;
using System.Linq;
using System.Reflection;
using Commands.Builder;
using Core;
using Core.Extensions;
using Metadata;
using MessageBoxes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Services;
using ViewModels;
using MarkupExtensions;

public static class DependencyInjectionExtensions
{
    #region Methoden

    public static IServiceCollection AddWpfServices(this IServiceCollection serviceCollection)
    {
        serviceCollection.TryAddSingleton<IViewService, ViewService>();
        serviceCollection.TryAddSingleton<IIconService, IconService>();
        serviceCollection.TryAddSingleton<MessageBoxIconService>();
        serviceCollection.TryAddSingleton<IMessageBoxService, MessageBoxService>();
        serviceCollection.TryAddTransient<IActiveWindowMemento, ActiveWindowMemento>();

        serviceCollection.TryAddTransient<ICommandBuilder, CommandBuilder>();

        return serviceCollection;
    }

    public static IServiceCollection AddViewModelsFromExecutingAssemblyAsService(this IServiceCollection serviceCollection)
    {
        // Frame 0 is this method and frame 1 its caller, so the caller's assembly is scanned.
        var assembly = new System.Diagnostics.StackFrame(1, false).GetMethod()!.DeclaringType!.Assembly;

        return serviceCollection.AddViewModelsFromAssemblyAsService(assembly);
    }

    public static IServiceCollection AddViewModelsFromAssemblyAsService(this IServiceCollection serviceCollection, Assembly assembly)
    {
        ArgumentGuard.ThrowIfNull(assembly, nameof(assembly));

        // Only concrete classes deriving from ViewModelBase, directly or indirectly, are kept.
        // Each is registered as itself and as transient.
        var viewModelTypes = assembly.GetTypes()
                                     .Where(t => t is { IsClass: true, IsAbstract: false } && t.IsSubclassOf(typeof(ViewModelBase)));

        foreach (var type in viewModelTypes)
        {
            serviceCollection.TryAddTransient(type);
        }

        return serviceCollection;
    }

    public static IServiceProvider UseWpfServices(this IServiceProvider serviceProvider)
    {
        // Throws if IViewService was never registered. MetadataService comes from GetService,
        // which yields null when no IMetadataService exists, and MetadataExtension then throws on
        // use.
        serviceProvider.GetRequiredService<IViewService>()
                       .Register<MessageBoxViewModel, MessageBoxView>();

        // Setup MetadataExtension
        MetadataExtension.MetadataService = serviceProvider.GetService<IMetadataService>();


        return serviceProvider;
    }
    #endregion
}
