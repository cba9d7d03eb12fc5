namespace Evvovio.Data.EventBus;

/// <summary>
/// Sent before a data context saves; a handler may change the entities or cancel the save.
/// </summary>
public class BeforeSaveEvent : SaveBusEventBase
{
    public BeforeSaveEvent(BeforeSaveEventArgs saveEventArgs)
        : base(saveEventArgs)
    {
    }

    /// <summary>
    /// Gets or sets whether the save is cancelled; this is the Cancel of the save's event args.
    /// </summary>
    public bool Cancel
    {
        get => ((BeforeSaveEventArgs)this.SaveEventArgs).Cancel;
        set => ((BeforeSaveEventArgs)this.SaveEventArgs).Cancel = value;
    }
}
