/*
 * Wires the data dispatcher into a service collection and application builder, with ITestItem as
 * the dispatched type. It then sends an AfterSaveEvent for a RemoteContext holding one added
 * TestItem through the event bus. The SignalR server processor must turn that save into one
 * message with one created item, and fetching by time must find it after the start but not after a
 * time one second ahead.
 */
using Evvovio.Core.EventBus;
using Evvovio.Data.EventBus;
using Evvovio.Data.Remote.AspNetCore;
using Evvovio.Data.TypeMapping;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Evvovio.Data.Remote.Tests;

public class DataDispatcherTests
{
    [Fact]
    public void A_save_of_a_dispatched_type_becomes_a_message_the_clients_can_fetch()
    {
        var mapper = new InterfaceClassMapper();
        mapper.RegisterMapping(typeof(ITestItem), typeof(TestItem));
        var services = new ServiceCollection().AddLogging().AddSingleton<IEventBusService, EventBusService>().AddSingleton<ITypeMapping>(mapper);
        services.AddDataDispatcher();
        var provider = services.BuildServiceProvider();
        var processor = provider.GetRequiredService<SignalRDataDispatcherServerProcessor>();
        new ApplicationBuilder(provider).UseDataDispatcher().AddProcessor(processor).ConfigureDispatcher(x => x.DispatchedTypes.Add(typeof(ITestItem)));
        var model = new RemoteModelDescription();
        model.RegisterType(typeof(TestItem), ModelTypeKind.Entity);
        using var context = new RemoteContext(mapper, new HttpTransportHandler(new HttpClient(), new TestJsonSerializer(), mapper), model, null);
        context.Add(new TestItem { Id = 5 });
        // The start lies one second back, so a message stamped during the send is newer than it.
        var start = DateTime.UtcNow.AddSeconds(-1);

        provider.GetRequiredService<IEventBusService>().Send(new AfterSaveEvent(new SaveEventArgs(context)));

        var item = Assert.Single(Assert.Single(processor.GetMessages(start)).CreatedItems);
        Assert.Equal(((object)5, "ITestItem"), (item.Id, item.Type));
        Assert.Empty(processor.GetMessages(DateTime.UtcNow.AddSeconds(1)));
    }
}
