namespace Evvovio.Legacy.Ipc.Remoting;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Evvovio.Legacy.Arguments;
using Evvovio.Legacy.Ipc.Facade;
using Evvovio.Legacy.Ipc.Helper;
using Newtonsoft.Json;
using Serilog;

/// <summary>
/// Remote receiver which receives remote calls from the remote process.
/// </summary>
[ComVisible(false)]
public class RemoteReceiver : RemoteBase, IDisposable
{
    private static readonly ILogger Log = Serilog.Log.Logger.ForContext<RemoteReceiver>();

    /// <summary>
    /// Initializes a new instance of the <see cref="RemoteReceiver"/> class.
    /// </summary>
    /// <param name="className">The class name of the remote interface.</param>
    /// <param name="ipcInstance">The ipc instance.</param>
    public RemoteReceiver(string className, ITwoWayIpc ipcInstance)
        : base(className, ipcInstance) => this.Ipc.Notify += this.IpcNotify;

    /// <summary>
    /// Occurs when a call was received from remote process.
    /// </summary>
    public event EventHandler<RemoteCallEventArgs> Called;

    /// <summary>
    /// Releases the resources used by this instance.
    /// </summary>
    public void Dispose()
    {
        // Following one-time logic support extended destruction pattern,
        // see Framework Design Guidelines, 2nd ed., S. 661 ff.
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Sets the specified ITwoWayIpc for use by this instance.
    /// </summary>
    /// <param name="ipc">Instance of an ITwoWayIpc interface to set.</param>
    /// <remarks>
    /// Sets the instance. Do not forget to update the corresponding ClassName.
    /// </remarks>
    public override void SetIpc(ITwoWayIpc ipc)
    {
        if (this.Ipc != null)
        {
            this.Ipc.Notify -= this.IpcNotify;
        }

        base.SetIpc(ipc);

        if (this.Ipc != null)
        {
            this.Ipc.Notify += this.IpcNotify;
        }
    }

    /// <summary>
    /// Sets an exception in the remote call result.
    /// </summary>
    /// <param name="remoteCallResult">Remote call result to receive exception information.</param>
    /// <param name="exception">The occurred exception.</param>
    protected static void SetException(RemoteCallResult remoteCallResult, Exception exception)
    {
        ArgumentGuard.ThrowIfNull(remoteCallResult, nameof(remoteCallResult));
        ArgumentGuard.ThrowIfNull(exception, nameof(exception));

        remoteCallResult.ExceptionMessage = exception.Message;

        foreach (var fullName in GetTypeNameHierarchy(exception.GetType()))
            remoteCallResult.ExceptionTypeHierarchy.Add(fullName);
    }

    /// <summary>
    /// Releases the unmanaged and - optionally - the managed resources used by this instance.
    /// </summary>
    /// <param name="disposing">
    /// <c>true</c> to release both managed resources; or <c>false</c> to release
    /// only unmanaged resources.
    /// </param>
    protected virtual void Dispose(bool disposing) => this.Ipc.Notify -= this.IpcNotify;

    /// <summary>
    /// Invokes the Called event.
    /// </summary>
    /// <param name="remoteCall">Remote call data.</param>
    protected virtual void OnCalled(RemoteCall remoteCall)
    {
        ArgumentGuard.ThrowIfNull(remoteCall, nameof(remoteCall));
        Log.Debug($"OnCalled from remote call with ID '{remoteCall.CallId}'");

        var callEventArgs = new RemoteCallEventArgs(remoteCall);
        var callResult = new RemoteCallResult { CallId = remoteCall.CallId };

        try
        {
            this.Called?.Invoke(this, callEventArgs);

            callResult.Result = callEventArgs.Result;
        }
        catch (Exception exception)
        {
            SetException(callResult, exception);
        }

        // Do not send a receive if "Execute"
        if (remoteCall.CallId == Guid.Empty) return;

        // Send call result back
        var jsonResult = JsonConvert.SerializeObject(callResult, this.JsonSettings);

        try
        {
            this.Ipc.SendMessage(RemoteCallResultPrefix + jsonResult);
        }
        catch (Exception exception)
        {
            throw new RemoteException("Antwort konnte nicht gesendet werden.", exception);
        }
    }

    private static IEnumerable<string> GetTypeNameHierarchy(Type type)
    {
        var currentType = type;
        do
        {
            yield return currentType.FullName;
            currentType = currentType.BaseType;
        }
        while (currentType != null && typeof(Exception).IsAssignableFrom(currentType));
    }

    private void IpcNotify(string message)
    {
        if (string.IsNullOrEmpty(message) || !message.StartsWith(RemoteCallPrefix, StringComparison.Ordinal))
            return;

        var remoteCall = JsonConvert.DeserializeObject<RemoteCall>(message[RemoteCallPrefix.Length..], this.JsonSettings);
        if (remoteCall != null && remoteCall.ClassName == this.ClassName)
            this.OnCalled(remoteCall);
    }
}

/// <summary>
/// Provides the IRemoteReceiverFactory for creating remote receivers which are specialised in
/// handling received and sending remote calls.
/// </summary>
[Guid("FDE70A0E-746D-462D-8F0A-598E333BF441")]
[ClassInterface(ClassInterfaceType.None)]
[ComVisible(true)]
public class RemoteReceiverFactory : IRemoteReceiverFactory
{
    /// <summary>
    /// Creates a receiver for the specified interface type which is used to send our results back to the
    /// remote call and
    /// registers it to the ITwoWayIpc instance.
    /// </summary>
    /// <param name="twoWayIpcInstance">An instance of an ITwoWayIpc.</param>
    /// <param name="facadeInstance">
    /// A handle to the facade instance. Type is supported interface within engine process.
    /// </param>
    /// <returns>A new instance of a RemoteReceiver&lt;IEvvovio3Facade&gt;.</returns>
    /// <exception cref="System.ArgumentNullException">
    /// If a parameter does not contain a value, for
    /// instance <c>null</c>.
    /// </exception>
    /// <exception cref="ArgumentException">Specified FacadeInstance is not supported.</exception>
    public IDisposable CreateReceiver(
        ITwoWayIpc twoWayIpcInstance,
        object facadeInstance)
    {
        ArgumentGuard.ThrowIfNull(twoWayIpcInstance, nameof(twoWayIpcInstance));
        ArgumentGuard.ThrowIfNull(facadeInstance, nameof(facadeInstance));

        var typesOfComObject = ComHelper.GetImplementedTypesOfComObject(facadeInstance);

        if (typesOfComObject.Contains(typeof(IEvvovio3Facade)))
            return new RemoteReceiver<IEvvovio3Facade>(twoWayIpcInstance, (IEvvovio3Facade)facadeInstance);

        throw new ArgumentException($"Keine unterstützte FacadeInstanz. [ {facadeInstance} ]");
    }

    /// <summary>
    /// Method to create remote receiver implementation by the specified interface name.
    /// </summary>
    /// <param name="interfaceName">Name of the interface to create remote receiver for.</param>
    /// <param name="twoWayIpcInstance">An instance of an ITwoWayIpc.</param>
    /// <param name="facadeInstance">
    /// A handle to the facade instance. Type is supported interface within engine process.
    /// </param>
    /// <returns>
    /// An instance of IDisposable that supports the management of an interface proxy to a COM
    /// server.
    /// </returns>
    public IDisposable CreateReceiverByType(
        string interfaceName,
        ITwoWayIpc twoWayIpcInstance,
        object facadeInstance)
    {
        ArgumentGuard.ThrowIfNull(twoWayIpcInstance, nameof(twoWayIpcInstance));
        ArgumentGuard.ThrowIfNull(facadeInstance, nameof(facadeInstance));
        ArgumentGuard.ThrowIfNullOrEmpty(interfaceName, nameof(interfaceName));

        var type = ComHelper.GetImplementedTypesOfComObject(facadeInstance)
            .FirstOrDefault(t => t.IsInterface && t.Name.Equals(interfaceName, StringComparison.OrdinalIgnoreCase));

        return type is not null
            ? (IDisposable)Activator.CreateInstance(typeof(RemoteReceiver<>).MakeGenericType(type), twoWayIpcInstance, facadeInstance)
            : null;
    }
}

/// <summary>
/// Remote receiver which receives remote calls from the remote process.
/// </summary>
/// <typeparam name="T">Type of the remote interface.</typeparam>
[ComVisible(false)]
public class RemoteReceiver<T> : RemoteReceiver
{
    private static readonly ILogger Log = Serilog.Log.Logger.ForContext<RemoteReceiver<T>>();
    private readonly T instance;

    /// <summary>
    /// Initializes a new instance of the <see cref="RemoteReceiver&lt;T&gt;"/> class.
    /// </summary>
    /// <param name="ipcInstance">The ipc instance.</param>
    /// <param name="instance">The instance of interface.</param>
    public RemoteReceiver(ITwoWayIpc ipcInstance, T instance)
        : base(typeof(T).Name, ipcInstance) => this.instance = instance;

    /// <inheritdoc />
    protected override async void OnCalled(RemoteCall remoteCall)
    {
        ArgumentGuard.ThrowIfNull(remoteCall, nameof(remoteCall));
        var callResult = new RemoteCallResult { CallId = remoteCall.CallId };
        Log.Debug($"OnCalled from remote call with ID '{callResult.CallId}'");

        try
        {
            callResult.Result =
                this.CallInstanceMethod(
                    typeof(T).GetMethods()
                        .Where(x => x.Name == remoteCall.MethodName)
                        .ElementAt(remoteCall.MethodIndex),
                    remoteCall.Arguments);
        }
        catch (System.Reflection.TargetInvocationException ex)
        {
            SetException(callResult, ex.InnerException);
        }
        catch (Exception ex)
        {
            SetException(callResult, ex);
        }

        if (callResult.Result is Task task)
        {
            try
            {
                // waiting for the call on "receiver side"
                await task.ConfigureAwait(false);

                // fetching the result which must be the awaited object
                // not related to type of the task
                var resultProperty = callResult.Result.GetType()
                    .GetProperty(nameof(Task<string>.Result));

                callResult.Result = resultProperty == null ? null : resultProperty.GetValue(task);
            }
            catch (Exception ex)
            {
                callResult.Result = null;
                SetException(callResult, ex);
            }
        }

        var jsonResult = JsonConvert.SerializeObject(callResult, JsonSettings);
        this.Ipc.SendMessage(RemoteCallResultPrefix + jsonResult);
    }

    private object CallInstanceMethod(
        System.Reflection.MethodInfo method,
        IEnumerable<object> values)
    {
        var parameterInfos = method.GetParameters();
        var typedValues = new object[parameterInfos.Length];

        var parameterIndex = 0;
        foreach (var value in values!)
        {
            var targetType = parameterInfos[parameterIndex].ParameterType;

            object convertedValue =
                value is IConvertible
                    ? (object)Convert.ChangeType(value, targetType, System.Globalization.CultureInfo.InvariantCulture)
                    : value;

            typedValues[parameterIndex++] = convertedValue;
        }

        return method.Invoke(this.instance, typedValues);
    }
}
