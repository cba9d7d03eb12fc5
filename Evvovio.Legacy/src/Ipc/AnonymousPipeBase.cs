/*
 * Provides two-way, line-based messaging over a pair of pipe streams that derived classes supply,
 * one for reading and one for writing. SendMessage frames each message between start and end
 * marker lines under a lock. A background reader collects the lines between markers and raises
 * Notify on a new thread per message. A second background thread polls IsConnected every 500 ms
 * and raises ConnectionLost. Dispose sets a flag that ends the polling loop and silences the
 * reader's error after the streams close.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Serilog;

namespace Evvovio.Legacy.Ipc
{
    [ComVisible(false)]
    public abstract class AnonymousPipeBase<T> : IDisposable, ITwoWayIpc
        where T : PipeStream
    {
        private static readonly ILogger Log = Serilog.Log.Logger.ForContext<AnonymousPipeBase<T>>();

        /// <summary>
        /// Marker lines delimit a message, which may span several lines; a message line equal to
        /// the end marker would end it early.
        /// </summary>
        private const string PipeCommandStart = "#PIPECOMMAND_START#";
        private const string PipeCommandEnd = "#PIPECOMMAND_END#";

        /// <summary>
        /// Serializes SendMessage calls so frames from different threads never interleave on the
        /// output stream.
        /// </summary>
        private readonly object lockObject = new object();
        private StreamWriter streamWriter;

        private bool isDisposed;

        protected AnonymousPipeBase()
        {
        }

        public event NotifyHandler Notify;

        public event EventHandler ConnectionLost;

        /// <summary>
        /// True only while both streams report connected; both must be assigned before this is
        /// read.
        /// </summary>
        public bool IsConnected { get => PipeStreamIn.IsConnected && PipeStreamOut.IsConnected; }

        protected T PipeStreamIn { get; set; }

        protected T PipeStreamOut { get; set; }

        public void SendMessage(string message)
        {
            try
            {
                lock (lockObject)
                {
                    Log.Debug("SendMessage " + message);

                    // The writer is created on first send and then kept, since disposing a
                    // StreamWriter closes PipeStreamOut. AutoFlush pushes each line out at once.
                    if (streamWriter == null)
                    {
                        streamWriter = new StreamWriter(PipeStreamOut, Encoding.UTF8) { AutoFlush = true };
                    }

                    streamWriter.WriteLine(PipeCommandStart);
                    streamWriter.WriteLine(message);
                    streamWriter.WriteLine(PipeCommandEnd);

                    // On Windows this blocks until the other side has read everything written.
                    if (OperatingSystem.IsWindows())
                    {
                        PipeStreamOut.WaitForPipeDrain();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error SendMessage.");
                throw;
            }
        }

        public void Dispose()
        {
            // Set first so the reader thread, whose blocked read fails once the streams below are
            // disposed, returns quietly, and the polling loop stops within one interval.
            isDisposed = true;
            streamWriter?.Dispose();
            PipeStreamIn?.Dispose();
            PipeStreamOut?.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Call only after PipeStreamIn and PipeStreamOut are assigned, since both threads use them
        /// immediately. Background threads do not keep the process alive.
        /// </summary>
        protected void StartReader()
        {
            var pipeReadThread = new Thread(IncomingMessageReader);
            pipeReadThread.IsBackground = true;
            pipeReadThread.Start();

            var pipeConnectionThread = new Thread(CheckConnection);
            pipeConnectionThread.IsBackground = true;
            pipeConnectionThread.Start();
        }

        private void CheckConnection()
        {
            // Starts from the state at thread start, so ConnectionLost fires once per change from
            // connected to disconnected, and not at all while the pipes have never connected.
            var isConnected = IsConnected;
            while (!isDisposed)
            {
                if (!IsConnected)
                {
                    if (isConnected)
                    {
                        isConnected = false;
                        ConnectionLost?.Invoke(this, EventArgs.Empty);
                    }
                }
                else
                {
                    isConnected = true;
                }

                Thread.Sleep(500);
            }
        }

        private void IncomingMessageReader()
        {
            try
            {
                Log.Debug("Start IncomingMessageReader");
                using (var sr = new StreamReader(PipeStreamIn, Encoding.UTF8))
                {
                    string input;
                    StringBuilder msg = null;

                    while ((input = sr.ReadLine()) != null)
                    {
                        Log.Debug("Read Message: " + input);

                        // Lines before a start marker are dropped. Inside a message every line,
                        // even another start marker, is appended until the end marker. ReadLine
                        // strips line endings and AppendLine re-adds Environment.NewLine, so
                        // multi-line messages arrive with that newline style.
                        if (input == PipeCommandEnd && msg != null)
                        {
                            // Remove the line break at the end
                            msg.Remove(msg.Length - Environment.NewLine.Length, Environment.NewLine.Length);
                            // SendMessage always writes a message line, so the builder held at
                            // least one newline to trim. An empty message arrives as an empty
                            // string.
                            Log.Debug($"RaiseNotification: {msg}");
                            RaiseNotification(msg.ToString());
                            msg = null;
                        }
                        else if (msg != null)
                        {
                            msg.AppendLine(input);
                        }
                        else if (input == PipeCommandStart)
                        {
                            msg = new StringBuilder();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // After Dispose the read fails because its stream was closed, and that is
                // swallowed. Any other error is logged and rethrown on this background thread.
                if (isDisposed)
                {
                    return;
                }

                Log.Error(e, "Error IncomingMessageReader.");
                throw;
            }
            finally
            {
                Log.Debug("Ende IncomingMessageReader");
            }
        }

        private void RaiseNotification(string message)
        {
            // Each message gets its own thread, STA on Windows, so handlers run off the reader
            // thread and may overlap or finish out of order.
            var notifyThread = new Thread((msg) => Notify?.Invoke((string)msg));
            if (OperatingSystem.IsWindows())
            {
                notifyThread.SetApartmentState(ApartmentState.STA);
            }
            notifyThread.Start(message);
        }
    }
}
