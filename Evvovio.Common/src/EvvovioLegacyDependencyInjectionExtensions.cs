/*
 * Exposes the static LegacyLibrary objects through dependency injection and sets the taskbar
 * grouping id. AddLegacyServices registers each LegacyLibrary member as a singleton under its
 * interface. UseLegacyServicesTaskbarGroupingDefault needs the built provider, because it resolves
 * IEvvovioRegistry from it to compute the grouping id.
 */
namespace Evvovio.Common;

using System;
using Evvovio.Core;
using Evvovio.Legacy;
using Evvovio.Legacy.File;
using Evvovio.Legacy.Settings;
using Evvovio.Legacy.Taskbar;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

public static class EvvovioLegacyDependencyInjectionExtensions
{
	/// <summary>
	/// TryAddSingleton skips any interface that is already registered, so earlier registrations
	/// win. The factories read LegacyLibrary only when the service is first resolved.
	/// </summary>
	public static IServiceCollection AddLegacyServices(this IServiceCollection serviceCollection)
	{
		ArgumentGuard.ThrowIfNull(serviceCollection, nameof(serviceCollection));

		// DriveMapper
		serviceCollection.TryAddSingleton<IDriveMapper>(sp => LegacyLibrary.DriveMapper);
		// EvvovioIni
		serviceCollection.TryAddSingleton<IEvvovioIni>(sp => LegacyLibrary.EvvovioIni);
		// EvvovioRegistry
		serviceCollection.TryAddSingleton<IEvvovioRegistry>(sp => LegacyLibrary.EvvovioRegistry);
		// TempFile
		serviceCollection.TryAddSingleton<ITempFile>(sp => LegacyLibrary.TempFile);
		// FileOperation
		serviceCollection.TryAddSingleton<IFileOperation>(sp => LegacyLibrary.FileOperation);
		// EvvovioConfig
		serviceCollection.TryAddSingleton<IEvvovioConfig>(sp => LegacyLibrary.EvvovioConfig);
		// TaskbarGrouping
		serviceCollection.TryAddSingleton<ITaskbarGrouping>(sp => LegacyLibrary.TaskbarGrouping);

		return serviceCollection;
	}

	/// <summary>
	/// Requires AddLegacyServices (or another IEvvovioRegistry registration) first, otherwise
	/// GetRequiredService throws.
	/// </summary>
	public static void UseLegacyServicesTaskbarGroupingDefault(this IServiceProvider serviceProvider)
	{
		IEvvovioRegistry? evvovioRegistry = serviceProvider.GetRequiredService<IEvvovioRegistry>();
		// Windows groups taskbar buttons by this id, so processes with the same IniPath share one
		// group and different IniPaths get separate groups.
		string appUserModelID = "EVVOVIO " + evvovioRegistry.IniPath;
		LegacyLibrary.TaskbarGrouping.SetGrouping(appUserModelID);
	}
}
