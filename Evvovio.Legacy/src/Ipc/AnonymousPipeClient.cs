/*
 * A pipe endpoint that opens the client ends of two anonymous pipes from a handle string and
 * starts the shared reader. The parameterless constructor plus Init allows creating it before the
 * handles are known.
 */
using System.IO.Pipes;
using System.Runtime.InteropServices;
using Evvovio.Legacy.Arguments;

namespace Evvovio.Legacy.Ipc
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(INotifyEvent))]
    public class AnonymousPipeClient : AnonymousPipeBase<AnonymousPipeClientStream>, IAnonymousPipeClient
    {
        public AnonymousPipeClient()
        {
        }

        public AnonymousPipeClient(string handleString)
        {
            Init(handleString);
        }

        public void Init(string handleString)
        {
            ArgumentGuard.ThrowIfNullOrEmpty(handleString, nameof(handleString));

            // Expects "in:out" as produced by AnonymousPipeServer.Handles, whose first part is the
            // server's output pipe. A string without ':' fails at parts[1].
            var parts = handleString.Split(':');

            PipeStreamIn = new AnonymousPipeClientStream(PipeDirection.In, parts[0]);
            PipeStreamOut = new AnonymousPipeClientStream(PipeDirection.Out, parts[1]);

            StartReader();
        }
    }
}
