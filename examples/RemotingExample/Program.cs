// Remoting of Evvovio.Legacy: this program (the parent) calls the methods of IRechner in a child
// process (this program again, started with -child) over two anonymous pipes.
// Run: dotnet run --project examples/RemotingExample
using Evvovio.Legacy.Ipc;
using Evvovio.Legacy.Ipc.Remoting;

if (args.Length == 2 && args[0] == "-child")
{
    // Child: answers the calls until the parent closes the pipes.
    using var client = new AnonymousPipeClient(args[1]);
    using var receiver = new RemoteReceiver<IRechner>(client, new Rechner());
    using var connectionLost = new ManualResetEventSlim();
    client.ConnectionLost += (s, e) => connectionLost.Set();
    client.SendMessage($"#Ready:{Path.GetFileName(Environment.ProcessPath)}#");
    connectionLost.Wait();
    return;
}

using var server = new AnonymousPipeServer();
var remote = new RemoteSender<IRechner>(server);

// The child is started on the first call and answers "#Ready:<program>#" when it listens.
remote.RemoteProcessStartup += (s, e) =>
{
    e.ProcessPath = Environment.ProcessPath;
    e.Arguments = $"-child {server.Handles}";
    e.Handled = true;
};

Console.WriteLine($"Addiere(2, 3) = {remote.Proxy.Addiere(2, 3)}");
Console.WriteLine($"GrüßeAsync(\"Welt\") = {await remote.Proxy.GrüßeAsync("Welt")}");
remote.Proxy.Merke("Termin um 10 Uhr");
Console.WriteLine($"Notiz() über AsyncProxy = {await remote.AsyncProxy.ExecuteAsync(r => r.Notiz())}");

/// <summary>
/// The interface called across the processes.
/// </summary>
public interface IRechner
{
    int Addiere(int a, int b);

    Task<string> GrüßeAsync(string name);

    void Merke(string notiz);

    string Notiz();
}

/// <summary>
/// Its implementation in the child process.
/// </summary>
public class Rechner : IRechner
{
    private string notiz;

    public int Addiere(int a, int b) => a + b;

    public async Task<string> GrüßeAsync(string name)
    {
        await Task.Delay(10);
        return $"Hallo {name} aus Prozess {Environment.ProcessId}";
    }

    public void Merke(string notiz) => this.notiz = notiz;

    public string Notiz() => notiz;
}
