// An AdvoAll-connected program: it starts the connector with the ini of its data store, reads and
// writes its settings in AdvoAll.cfg, asks for the AdvoServ service and runs until a close signal
// (for instance LockForUser= written into the ini) or Enter, then stops the connector.
// Run: dotnet run --project examples/AdvoAllExample -- <ini path>
using Evvovio.AdvoAll.Library;

if (args.Length != 1)
{
    Console.WriteLine("Usage: AdvoAllExample <ini path>");
    return 1;
}

using (var connector = new CAdvoAllConnector())
{
    var closed = new TaskCompletionSource<EnCloseReason>();
    connector.CloseSignal += reason => closed.TrySetResult(reason);
    connector.Init("Beispiel", Path.GetFullPath(args[0]));

    Console.WriteLine($"Einstellungen: {connector.ReadConfig()}");
    connector.WriteConfig($"<Einstellung Gestartet=\"{DateTime.Now:s}\" />");
    Console.WriteLine($"Gespeichert: {connector.ReadConfig()}");
    Console.WriteLine($"AdvoServ installiert: {CAdvoServStatus.IsInstalled()}, läuft: {CAdvoServStatus.IsRunning()}");

    Console.WriteLine("Läuft bis zu einem Schließsignal oder Enter.");
    var enter = Task.Run(Console.ReadLine);
    if (await Task.WhenAny(closed.Task, enter) == closed.Task)
    {
        Console.WriteLine($"Schließsignal: {closed.Task.Result}");
    }
}

Console.WriteLine("Beendet.");
return 0;
