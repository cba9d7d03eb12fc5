/*
 * Extension methods that resolve the data context, its context factory and the entity cache from a
 * service provider. Each uses GetRequiredService, so a missing registration throws instead of
 * returning null.
 */
using Evvovio.Data;
using Microsoft.Extensions.DependencyInjection;

namespace Evvovio.BusinessModel.Extensions
{
	public static class ServiceProviderExtensionMethods
	{
		public static IEvvovioContext GetContext(
			this IServiceProvider serviceProvider)
			=> serviceProvider.GetRequiredService<IEvvovioContext>();

		public static IDataContextFactory<IEvvovioContext> GetContextFactory(
			this IServiceProvider serviceProvider)
			=> serviceProvider.GetRequiredService<IDataContextFactory<IEvvovioContext>>();

		public static IEntityCache GetEntityCache(
			this IServiceProvider serviceProvider)
			=> serviceProvider.GetRequiredService<IEntityCache>();
	}
}
