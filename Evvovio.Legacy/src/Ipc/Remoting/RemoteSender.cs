/*
 * Sends method calls to another process over a two-way IPC channel. The generic sender wraps an
 * interface in a Castle DynamicProxy. Its interceptor turns each call into a RemoteCallExecutor
 * carrying the method name, an overload index and the arguments, and chooses how to run it from
 * the return type. BeforeExecute can start the remote process on demand and wait for its ready
 * message. GetException rebuilds a remote failure as a local exception.
 */
#nullable enable

using Castle.DynamicProxy;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Evvovio.Legacy.Ipc.Remoting;

[ComVisible(false)]
public class RemoteSender : RemoteBase
{
    private Process? remoteProcess;

    public RemoteSender(
        string className,
        ITwoWayIpc ipcInstance)
        : base(className, ipcInstance)
    {
    }

    public event EventHandler<RemoteProcessEventArgs>? RemoteProcessStartup;

    public event EventHandler<RemoteExceptionEventArgs>? ResolveException;

    public TimeSpan Timeout { get; set; } = TimeSpan.FromMinutes(1);

    public Action? WaitAction { get; set; }

    public bool WaitForVoidMethods { get; set; } = true;

    public bool IsEnabled { get; set; } = true;

    /// <summary>
    /// The method name defaults to the calling member, and methodIndex tells same-named overloads
    /// apart.
    /// </summary>
    public RemoteCallExecutor Call(
        [CallerMemberName] string method = null!,
        int methodIndex = 0) =>
        new RemoteCallExecutor(this, method, methodIndex, this.WaitAction);

    internal void BeforeExecute()
    {
        // Startup runs only when the event has a subscriber and no started process is still alive,
        // so a process that has exited gets started again.
        if (this.RemoteProcessStartup is null ||
            (this.remoteProcess != null && !this.remoteProcess.HasExited))
        {
            return;
        }

        var eventArgs = new RemoteProcessEventArgs();
        this.RemoteProcessStartup(this, eventArgs);

        // A subscriber must set Handled and supply the path, the arguments and the startup
        // timeout, or no process is started.
        if (!eventArgs.Handled)
        {
            return;
        }

        var isReady = false;

        void ipc_Notify(string message)
        {
            if (message == "#Ready:" + Path.GetFileName(eventArgs.ProcessPath) + "#")
            {
                isReady = true;
            }
        }

        this.Ipc.Notify += ipc_Notify;

        try
        {
            // The handler is attached before the start so an early ready message isn't missed.
            // After a timeout the process stays recorded, so a later call that finds it alive
            // won't start it again.
            this.remoteProcess =
                Process.Start(eventArgs.ProcessPath, eventArgs.Arguments);

            var timer = Stopwatch.StartNew();

            while (!isReady)
            {
                if (timer.Elapsed > eventArgs.StartupTimeout)
                {
                    throw new TimeoutException(
                        "Remoteanwendung war nicht innerhalb des Zeitfensters bereit.");
                }

                // Polls every 10 ms, blocking the calling thread until the process is ready or the
                // timeout passes.
                System.Threading.Thread.Sleep(10);
            }
        }
        finally
        {
            // Detached in every case, so repeated startups don't stack handlers.
            this.Ipc.Notify -= ipc_Notify;
        }
    }

    internal Exception GetException(
        RemoteCallResult remoteCallResult)
    {
        Exception? exception = null;

        if (remoteCallResult.ExceptionTypeHierarchy.Any())
        {
            // Only the first entry of the hierarchy selects the mapping, and each listed type is
            // recreated locally with the remote message.
            switch (remoteCallResult.ExceptionTypeHierarchy.First())
            {
                case "System.ArgumentException":
                    exception = new ArgumentException(remoteCallResult.ExceptionMessage);

                    break;

                case "System.InvalidOperationException":
                    exception = new InvalidOperationException(remoteCallResult.ExceptionMessage);

                    break;

                case "System.ArgumentNullException":
                    exception = new ArgumentNullException(null, remoteCallResult.ExceptionMessage);

                    break;

                case "System.IO.FileNotFoundException":
                    exception = new System.IO.FileNotFoundException(remoteCallResult.ExceptionMessage);

                    break;

                case "System.IO.IOException":
                    exception = new System.IO.IOException(remoteCallResult.ExceptionMessage);

                    break;

                case "System.IO.PathTooLongException":
                    exception = new System.IO.PathTooLongException(remoteCallResult.ExceptionMessage);

                    break;

                default:
                    // Other types go to ResolveException subscribers, which may set Exception. If
                    // none does, or the hierarchy is empty, an InvalidOperationException with the
                    // remote message is returned.
                    var exceptionEventArgs =
                        new RemoteExceptionEventArgs(remoteCallResult.ExceptionMessage,
                            remoteCallResult.ExceptionTypeHierarchy);

                    this.ResolveException?.Invoke(this, exceptionEventArgs);

                    exception = exceptionEventArgs.Exception;

                    break;
            }
        }

        return exception ?? new InvalidOperationException(remoteCallResult.ExceptionMessage);
    }
}

[ComVisible(false)]
public class RemoteSender<T> : RemoteSender
{
    private static readonly ProxyGenerator ProxyGenerator = new();

    public RemoteSender(
        ITwoWayIpc ipcInstance)
        : base(typeof(T).Name, ipcInstance)
    {
        // The proxy has no target, so every call on it reaches the interceptor, and T's simple
        // name becomes the remote class name.
        this.Proxy = (T)ProxyGenerator.CreateInterfaceProxyWithoutTarget(
            typeof(T),
            new RemoteProxyInterceptor(this));

        this.AsyncProxy = new AsyncProxy<T>(this);
    }

    public T Proxy { get; }

    public AsyncProxy<T> AsyncProxy { get; }

    private class RemoteProxyInterceptor : IInterceptor
    {
        private readonly RemoteSender remote;

        public RemoteProxyInterceptor(RemoteSender remote)
        {
            this.remote = remote;
        }

        public void Intercept(IInvocation invocation)
        {
            var method = invocation.Method;

            // The overload index is the method's position among same-named public methods of its
            // declaring type, in the order GetMethods lists them. For example, the second of two
            // Save overloads gives 1.
            var methodsInClass = method.DeclaringType!.GetMethods()
                .Where(x => x.Name == method.Name)
                .ToList();

            var methodIndex = methodsInClass.IndexOf(method);

            var call = this.remote.Call(method.Name, methodIndex);

            var argumentIndex = 0;
            foreach (var parameter in method.GetParameters())
            {
                var argument = invocation.Arguments[argumentIndex++];
                call.AddArgument(argument);
            }

            // A void method runs without waiting only when WaitForVoidMethods is off; otherwise it
            // falls through to ExecuteAndWait.
            if (method.ReturnType == typeof(void) && !this.remote.WaitForVoidMethods)
            {
                call.Execute();
            }
            else if (method.ReturnType == typeof(Task))
            {
                invocation.ReturnValue = call.ExecuteAsync();
            }
            else if (method.ReturnType.IsGenericType &&
                     method.ReturnType.GetGenericTypeDefinition() == typeof(Task<>))
            {
                // Task<TResult> needs the generic ExecuteAsync closed over TResult, which is read
                // from the Result property: Task<int> gives ExecuteAsync<int>.
                var genericExecuteAsync = typeof(RemoteCallExecutor)
                    .GetMethods()
                    .FirstOrDefault(x => x.Name == nameof(RemoteCallExecutor.ExecuteAsync) &&
                                         x.IsGenericMethod)!;

                var resultProperty = method.ReturnType.GetProperty(nameof(Task<object>.Result))!;

                invocation.ReturnValue = genericExecuteAsync
                    .MakeGenericMethod(resultProperty.PropertyType)
                    .Invoke(call, null);
            }
            else
            {
                // Other return types, including void while waiting is on, go through
                // ExecuteAndWait with the declared return type.
                invocation.ReturnValue = call.ExecuteAndWait(invocation.Method.ReturnType);
            }
        }
    }
}
