/*
 * Checks EventBusService dispatching with a generic handler that records each event it processes
 * and can be set to throw. An event should reach only handlers for its own type, and EventRaised
 * should report it. A throwing handler should stop the send with EventBusException before later
 * handlers run.
 */
using Evvovio.Core.EventBus;
using Xunit;

namespace Evvovio.Core.Tests;

public class EventBusTests
{
    private sealed class SavedEvent : BusEventBase
    {
    }

    private sealed class DeletedEvent : BusEventBase
    {
    }

    private sealed class Handler<TEvent> : EventBusHandler<TEvent> where TEvent : IBusEvent
    {
        public List<TEvent> Processed { get; } = new();

        public Exception Failure { get; set; }

        /// <summary>
        /// The event is recorded before the throw, so even a failing handler lists the event it
        /// got.
        /// </summary>
        public override void ProcessInternal(TEvent busEvent)
        {
            Processed.Add(busEvent);
            if (Failure != null)
            {
                throw Failure;
            }
        }
    }

    [Fact]
    public void ReachesOnlyTheHandlersThatCanProcessTheEvent()
    {
        var saved = new Handler<SavedEvent>();
        var deleted = new Handler<DeletedEvent>();
        IEventBusService bus = new EventBusService { Handlers = { saved, deleted } };
        var raised = new List<IBusEvent>();
        bus.EventRaised += (_, e) => raised.Add(e.Value);

        var busEvent = new SavedEvent();
        busEvent.AddParameter("Sachbearbeiter", "AB");
        bus.Send(busEvent);

        Assert.Equal(new[] { busEvent }, saved.Processed);
        Assert.Equal("AB", saved.Processed[0].GetParameter<string>("Sachbearbeiter"));
        Assert.Empty(deleted.Processed);
        // EventRaised reports the sent event once, although only one of the two handlers processed
        // it.
        Assert.Equal(new IBusEvent[] { busEvent }, raised);
    }

    [Fact]
    public void AFailingHandlerStopsTheSendWithEventBusException()
    {
        var failing = new Handler<SavedEvent> { Failure = new InvalidOperationException() };
        var next = new Handler<SavedEvent>();
        var bus = new EventBusService { Handlers = { failing, next } };

        var exception = Assert.Throws<EventBusException>(() => bus.Send(new SavedEvent()));

        Assert.IsType<InvalidOperationException>(exception.InnerException);
        // next handles the same event type and comes after the failing handler, so its empty list
        // shows that the send stopped there.
        Assert.Empty(next.Processed);
    }
}
