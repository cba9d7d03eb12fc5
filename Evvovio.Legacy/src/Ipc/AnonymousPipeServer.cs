/*
 * Creates both anonymous pipes with inheritable client ends and starts reading at once; the reader
 * waits until a client writes.
 */
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;

namespace Evvovio.Legacy.Ipc
{
    [ComVisible(false)]
    public class AnonymousPipeServer : AnonymousPipeBase<AnonymousPipeServerStream>
    {
        public AnonymousPipeServer()
        {
            PipeStreamIn = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable);
            PipeStreamOut = new AnonymousPipeServerStream(PipeDirection.Out, HandleInheritability.Inheritable);

            StartReader();
        }

        public string Handles
        {
            get
            {
                // Out comes first because the client reads parts[0] as its input, so it receives
                // what this server writes.
                return PipeStreamOut.GetClientHandleAsString() + ":" + PipeStreamIn.GetClientHandleAsString();
            }
        }

        /// <summary>
        /// To run the AnonymousPipeClient make sure you have not called this method.
        /// </summary>
        public void DisposeLocalCopyOfClientHandles()
        {
            // Closes this process's copies of both client ends. Afterwards the strings from
            // Handles help only a process that already inherited those handles.
            PipeStreamIn.DisposeLocalCopyOfClientHandle();
            PipeStreamOut.DisposeLocalCopyOfClientHandle();
        }
    }
}
