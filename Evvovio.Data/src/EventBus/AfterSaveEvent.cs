namespace Evvovio.Data.EventBus;

/// <summary>
/// Sent after a data context has saved.
/// </summary>
public class AfterSaveEvent : SaveBusEventBase
{
    public AfterSaveEvent(SaveEventArgs saveEventArgs)
        : base(saveEventArgs)
    {
    }
}
