/*
 * Checks that a handler derived from EvvovioEventBusHandler gets the Sachbearbeiter that another
 * handler wrote into the event's parameters. The writing handler is listed before SaveHandler in
 * the bus, so the parameter is already set when the event reaches SaveHandler.
 */
using Evvovio.Common.Features;
using Evvovio.Core.EventBus;
using Microsoft.Extensions.DependencyInjection;

namespace Evvovio.Common.Tests;

public class EventBusHandlerTests
{
    private sealed class SaveEvent : BusEventBase
    {
    }

    /// <summary>
    /// Answers false for every feature name. It is the only service in the provider that
    /// SaveHandler receives.
    /// </summary>
    private sealed class NoFeatures : IFeatureCheck
    {
        public bool HasFeature(string featureName) => false;
    }

    /// <summary>
    /// Writes the current user as the server's CurrentUserHandler does.
    /// </summary>
    private sealed class CurrentUserHandler : EventBusHandler<SaveEvent>
    {
        public override void ProcessInternal(SaveEvent busEvent) => busEvent.AddParameter(EventParameterKey.SachbearbeiterId, "AB");
    }

    private sealed class SaveHandler : EvvovioEventBusHandler<SaveEvent>
    {
        public SaveHandler(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        public List<string> Sachbearbeiter { get; } = new();

        /// <summary>
        /// Records each value that the base class passes in, so the test can check exactly what
        /// arrived and how often.
        /// </summary>
        public override void Process(SaveEvent busEvent, string sachbearbeiter) => Sachbearbeiter.Add(sachbearbeiter);
    }

    [Fact]
    public void SaveHandlerReceivesTheCurrentUser()
    {
        using var provider = new ServiceCollection().AddSingleton<IFeatureCheck, NoFeatures>().BuildServiceProvider();
        var saveHandler = new SaveHandler(provider);
        var bus = new EventBusService { Handlers = { new CurrentUserHandler(), saveHandler } };

        bus.Send(new SaveEvent());

        Assert.Equal(new[] { "AB" }, saveHandler.Sachbearbeiter);
    }
}
