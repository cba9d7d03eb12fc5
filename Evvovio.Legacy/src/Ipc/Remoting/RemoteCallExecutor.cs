namespace Evvovio.Legacy.Ipc.Remoting;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Serilog;

/// <summary>
/// Represents a remote call.
/// </summary>
[ComVisible(false)]
public class RemoteCallExecutor
{
    private static readonly ILogger Log = Serilog.Log.Logger.ForContext<RemoteCallExecutor>();
    private readonly string methodName;
    private readonly int methodIndex;
    private readonly List<object> arguments = new();
    private readonly RemoteSender remoteSender;
    private TimeSpan timeout;
    private Guid? lastCallId;
    private RemoteCallResult lastReceivedCallResult;
    private Action waitAction;

    internal RemoteCallExecutor(RemoteSender remoteSender, string methodName, int methodIndex, Action waitAction)
    {
        this.methodName = methodName;
        this.methodIndex = methodIndex;
        this.timeout = remoteSender.Timeout;
        this.remoteSender = remoteSender;
        this.waitAction = waitAction;
    }

    private event Action<RemoteCallResult> CallResultReceived;

    /// <summary>
    /// Sets the timeout for the call to wait for a result to return.
    /// </summary>
    /// <param name="timeout">A <see cref="TimeSpan"/> interval.</param>
    /// <returns>The fluent <see cref="RemoteCallExecutor"/>.</returns>
    public RemoteCallExecutor WithTimeout(TimeSpan timeout)
    {
        this.timeout = timeout;
        return this;
    }

    /// <summary>
    /// Adds an argument to pass to call.
    /// </summary>
    /// <param name="value">Argument to pass.</param>
    /// <returns>The fluent <see cref="RemoteCallExecutor"/>.</returns>
    public RemoteCallExecutor AddArgument(object value)
    {
        arguments.Add(value);
        return this;
    }

    /// <summary>
    /// Executes the call and do not wait for a return value. Any errors are ignored.
    /// </summary>
    public void Execute()
    {
        var message = PrepareCall(Guid.Empty);
        Log.Debug("Execute call without waiting: " + message);

        try
        {
            remoteSender.Ipc.SendMessage(message);
        }
        catch (Exception exception)
        {
            throw new RemoteException("Befehl konnte nicht gesendet werden.", exception);
        }
    }

    /// <summary>
    /// Executes the call and waits until a result return value is provided by the remote system.
    /// </summary>
    /// <param name="returnType">
    /// Specifies the type of the method result. Needed to deserialize only the result and not the
    /// whole result message.
    /// </param>
    /// <returns>Returned value by remote system.</returns>
    /// <exception cref="TimeoutException"> when remote system did not replied within a given timespan.
    /// </exception>
    public object ExecuteAndWait(Type returnType)
    {
        lastCallId = Guid.NewGuid();
        var message = PrepareCall(lastCallId.Value);

        remoteSender.Ipc.Notify += this.Ipc_Notify;
        Log.Debug("Execute call and wait: " + message);

        try
        {
            remoteSender.Ipc.SendMessage(message);
        }
        catch (Exception exception)
        {
            throw new RemoteException("Befehl konnte nicht gesendet werden.", exception);
        }

        var watch = Stopwatch.StartNew();
        while (lastReceivedCallResult == null)
        {
            if (watch.Elapsed > timeout)
            {
                watch.Stop();
                Log.Error($"Timeout reached for call with id {lastCallId}.");
                throw new TimeoutException($"Die Remoteanwendung antwortete auf den Methodenaufruf '{methodName}' nicht in der vorgegeben Zeit.");
            }

            if (!remoteSender.Ipc.IsConnected)
            {
                throw new RemoteException("Die Verbindung wurde getrennt");
            }

            Thread.Sleep(50);
            waitAction?.Invoke();
        }

        if (lastReceivedCallResult.ExceptionTypeHierarchy.Any())
        {
            // fetching the exception from last received result
            throw remoteSender.GetException(lastReceivedCallResult);
        }

        if (returnType == typeof(void))
        {
            return null;
        }

        var result = lastReceivedCallResult.Result;

        if (result is IConvertible)
        {
            result = Convert.ChangeType(lastReceivedCallResult.Result, returnType, CultureInfo.InvariantCulture);
        }

        return result;
    }

    /// <summary>
    /// executes the call async and returns the result when the remote call system returns a result.
    /// </summary>
    /// <returns>Task.</returns>
    public Task ExecuteAsync()
    {
        return this.CreateTask<bool>(remoteCallResult => true);
    }

    /// <summary>
    /// executes the call async and returns the result when the remote call system returns a result.
    /// </summary>
    /// <typeparam name="TResult">
    /// Specifies the type of the method result. Needed to deserialize only the result and not the
    /// whole result message.
    /// </typeparam>
    /// <returns>Returned value by remote system.</returns>
    public Task<TResult> ExecuteAsync<TResult>()
    {
        return this.CreateTask(remoteCallResult =>
        {
            object result = remoteCallResult.Result;

            if (result is IConvertible)
            {
                result =
                    (TResult)Convert.ChangeType(result, typeof(TResult), CultureInfo.InvariantCulture);
            }

            return (TResult)result;
        });
    }

    private Task<TResult> CreateTask<TResult>(Func<RemoteCallResult, TResult> returnValueCreator)
    {
        this.lastCallId = Guid.NewGuid();
        var message = this.PrepareCall(this.lastCallId.Value);

        this.remoteSender.Ipc.Notify += Ipc_Notify;
        Log.Debug($"Execute call async<{nameof(TResult)}>: {message}");

        var taskCompletionSource = new TaskCompletionSource<TResult>();

        var cancellationTokenSource = new CancellationTokenSource(this.timeout);
        cancellationTokenSource.Token.Register(
            () => taskCompletionSource.TrySetCanceled());

        void OnConnectionLost(object sender, EventArgs e)
        {
            taskCompletionSource.TrySetException(new RemoteException("Verbindung ist abgebrochen"));
            cancellationTokenSource.Dispose();
        }

        this.remoteSender.Ipc.ConnectionLost += OnConnectionLost;

        void OnCallResultReceived(RemoteCallResult remoteCallResult)
        {
            if (!cancellationTokenSource.IsCancellationRequested)
            {
                // implementing with correct exception of remote side for business logic
                if (remoteCallResult.ExceptionTypeHierarchy.Any())
                {
                    taskCompletionSource.SetException(this.remoteSender.GetException(this.lastReceivedCallResult));
                }
                else
                {
                    taskCompletionSource.SetResult(returnValueCreator(remoteCallResult));
                }
            }

            this.remoteSender.Ipc.ConnectionLost -= OnConnectionLost;
            cancellationTokenSource.Dispose();
        }

        this.CallResultReceived += OnCallResultReceived;

        try
        {
            remoteSender.Ipc.SendMessage(message);
        }
        catch (Exception exception)
        {
            throw new RemoteException("Befehl konnte nicht gesendet werden.", exception);
        }

        return taskCompletionSource.Task;
    }

    private string PrepareCall(Guid callId)
    {
        while (!remoteSender.IsEnabled)
        {
            Thread.Sleep(50);
            waitAction?.Invoke();
        }

        var remoteCall = new RemoteCall
        {
            CallId = callId,
            ClassName = remoteSender.ClassName,
            MethodName = methodName,
            MethodIndex = methodIndex,
        };

        foreach (var argument in arguments)
        {
            remoteCall.Arguments.Add(argument);
        }

        remoteSender.BeforeExecute();

        string message = JsonConvert.SerializeObject(remoteCall, remoteSender.JsonSettings);
        return RemoteBase.RemoteCallPrefix + message;
    }

    private void Ipc_Notify(string message)
    {
        if (string.IsNullOrEmpty(message) || !message.StartsWith(RemoteBase.RemoteCallResultPrefix, StringComparison.Ordinal))
            return;

        var callResult = JsonConvert.DeserializeObject<RemoteCallResult>(message[RemoteBase.RemoteCallResultPrefix.Length..], remoteSender.JsonSettings);
        Log.Debug($"Received call result for call with id: {callResult?.CallId}");
        if (callResult != null && callResult.CallId == lastCallId)
        {
            Log.Debug($"Received call result for awaited call with ID '{callResult.CallId}'.");
            lastReceivedCallResult = callResult;
            remoteSender.Ipc.Notify -= Ipc_Notify;
            lastCallId = null;
            CallResultReceived?.Invoke(callResult);
        }
    }
}
