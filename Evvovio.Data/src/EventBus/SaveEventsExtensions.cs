using Evvovio.Core.EventBus;
using Microsoft.Extensions.DependencyInjection;

namespace Evvovio.Data.EventBus;

/// <summary>
/// Connects the saves of the data contexts to the event bus.
/// </summary>
public static class SaveEventsExtensions
{
    /// <summary>
    /// Sends a <see cref="BeforeSaveEvent"/> for each Saving and an <see cref="AfterSaveEvent"/> for
    /// each Saved of every registered <see cref="IDataContextFactory"/> to the <see cref="IEventBusService"/>.
    /// </summary>
    public static void UseSaveEvents(this IServiceProvider serviceProvider)
    {
        var eventBusService = serviceProvider.GetRequiredService<IEventBusService>();

        foreach (var factory in serviceProvider.GetServices<IDataContextFactory>())
        {
            factory.Saving += (_, e) => eventBusService.Send(new BeforeSaveEvent(e));
            factory.Saved += (_, e) => eventBusService.Send(new AfterSaveEvent(e));
        }
    }
}
