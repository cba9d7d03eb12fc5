/*
 * Builds remote-call proxies for COM clients: one for the fixed client facade interface, and one
 * for any loaded type found by its simple name. Both skip waiting on void methods, allow twenty
 * days per call and use the caller's wait action.
 */
#nullable enable

using Evvovio.Legacy.Arguments;
using Evvovio.Legacy.Ipc.Facade;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Evvovio.Legacy.Ipc.Remoting;

[Guid("3DC232A2-55FF-43C8-B1A9-D7DFDFDBA6C6")]
[ClassInterface(ClassInterfaceType.None)]
[ComVisible(true)]
public class RemoteSenderFactory : IRemoteSenderFactory
{
    /// <summary>
    /// The cache is static and shared by all instances, so every access to it is locked.
    /// </summary>
    private static readonly Dictionary<string, Type> typeNameToTypeCache = new();

    public IEvvovioClientFacade CreateSender(
        ITwoWayIpc twoWayIpcInstance,
        IWaiting waitingInstance)
    {
        ArgumentGuard.ThrowIfNull(twoWayIpcInstance, nameof(twoWayIpcInstance));
        ArgumentGuard.ThrowIfNull(waitingInstance, nameof(waitingInstance));

        var remote = new RemoteSender<IEvvovioClientFacade>(twoWayIpcInstance)
        {
            WaitForVoidMethods = false,
            Timeout = TimeSpan.FromDays(20),
            WaitAction = waitingInstance.WaitAction
        };

        return remote.Proxy;
    }

    public object CreateSenderByType(
        string interfaceName,
        ITwoWayIpc twoWayIpcInstance,
        IWaiting waitingInstance)
    {
        ArgumentGuard.ThrowIfNullOrEmpty(interfaceName, nameof(interfaceName));
        ArgumentGuard.ThrowIfNull(twoWayIpcInstance, nameof(twoWayIpcInstance));
        ArgumentGuard.ThrowIfNull(waitingInstance, nameof(waitingInstance));

        Type? type;
        lock (typeNameToTypeCache)
        {
            typeNameToTypeCache.TryGetValue(interfaceName, out type);
        }

        // The lock covers only the cache read and write, not the scan, so concurrent misses for
        // one name may each scan, and the later write replaces the earlier one.
        if (type is null)
        {
            // The first type in any loaded assembly whose simple name matches, ignoring case, is
            // used. Names that aren't found aren't cached and are scanned again on each call.
            type = AppDomain.CurrentDomain
                .GetAssemblies()
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(a => string.Equals(a.Name, interfaceName,
                    StringComparison.OrdinalIgnoreCase));

            if (type is not null)
            {
                lock (typeNameToTypeCache)
                {
                    typeNameToTypeCache[interfaceName] = type;
                }
            }
        }

        if (type is null)
        {
            throw new InvalidOperationException($"Angefragte Sender-Klasse {interfaceName} " +
                                                $"nicht in den in den Prozess geladenen Klassen gefunden");
        }

        // The sender type is known only at run time, so it's built with MakeGenericType and
        // configured through dynamic. Wrapping WaitAction in an Action gives the dynamic
        // assignment a concrete delegate type.
        dynamic remote = Activator.CreateInstance(typeof(RemoteSender<>).MakeGenericType(type), twoWayIpcInstance)!;
        remote.WaitForVoidMethods = false;
        remote.Timeout = TimeSpan.FromDays(20);
        remote.WaitAction = new Action(waitingInstance.WaitAction);

        return remote.Proxy;
    }
}
