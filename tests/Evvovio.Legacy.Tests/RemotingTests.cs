/*
 * RemoteSender creates proxies for IRechner whose calls travel over an AnonymousPipeServer to a
 * child process started from the example executable. The process path and arguments come from the
 * RemoteProcessStartup handler. The second test reaches the sender's protected JSON settings
 * through a small subclass and checks that they refuse foreign types in a call result.
 */
using Evvovio.Legacy.Ipc;
using Evvovio.Legacy.Ipc.Remoting;
using Newtonsoft.Json;
using Xunit;

namespace Evvovio.Tests.Legacy;

public class RemotingTests
{
    [Fact]
    public async Task InterfaceIsCalledInChildProcess()
    {
        using var server = new AnonymousPipeServer();
        var remote = new RemoteSender<IRechner>(server);
        // Setting Handled tells the sender to start the process described by ProcessPath and
        // Arguments. The child gets the pipe handles on its command line, and the file name has
        // .exe only on Windows.
        remote.RemoteProcessStartup += (s, e) =>
        {
            e.ProcessPath = Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "RemotingExample.exe" : "RemotingExample");
            e.Arguments = $"-child {server.Handles}";
            e.Handled = true;
        };

        Assert.Equal(5, remote.Proxy.Addiere(2, 3));
        var greeting = await remote.Proxy.GrüßeAsync("Welt");
        Assert.StartsWith("Hallo Welt aus Prozess ", greeting);
        // The greeting contains the id of the process that answered, which must differ from the
        // test process's own id.
        Assert.NotEqual($"Hallo Welt aus Prozess {Environment.ProcessId}", greeting);
        // Merke stores a note in the child, and Notiz called later reads it back, so the same
        // child keeps its state between calls.
        remote.Proxy.Merke("Termin");
        Assert.Equal("Termin", await remote.AsyncProxy.ExecuteAsync(r => r.Notiz()));
    }

    [Fact]
    public void ACallResultOfATypeOutsideEvvovioAndPlainValuesIsRefused()
    {
        using var server = new AnonymousPipeServer();
        var settings = new Sender(server).Settings;

        // A $type outside Evvovio that is not a plain value must fail to deserialize with
        // JsonSerializationException.
        Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<RemoteCallResult>(
            """{"Result":{"$type":"System.Text.StringBuilder, mscorlib"}}""", settings));
    }

    /// <summary>
    /// This subclass exists only to make the protected JsonSettings visible to the test.
    /// </summary>
    private sealed class Sender(ITwoWayIpc ipc) : RemoteSender<IRechner>(ipc)
    {
        public JsonSerializerSettings Settings => JsonSettings;
    }
}
