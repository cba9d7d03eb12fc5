namespace Evvovio.Legacy.Ipc.Remoting;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Evvovio.Legacy.Arguments;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Serilog;

/// <summary>
/// Base-class of all remote class, but not usefull by its own.
/// </summary>
[ComVisible(false)]
public abstract class RemoteBase
{
    /// <summary>
    /// Prefix of each message for sending a remote call.
    /// </summary>
    internal const string RemoteCallPrefix = "$RemoteCall:";

    /// <summary>
    /// Prefix of each message for sending a result message of remote call.
    /// </summary>
    internal const string RemoteCallResultPrefix = "$RemoteCallResult:";

    /// <summary>
    /// Intializes a new instance of the <see cref="RemoteBase"/> class.
    /// </summary>
    /// <param name="className">Class name of the remote class.</param>
    /// <param name="ipcInstance">Ipc instance.</param>
    protected RemoteBase(string className, ITwoWayIpc ipcInstance)
    {
        ArgumentGuard.ThrowIfNullOrEmpty(className, nameof(className));
        ArgumentGuard.ThrowIfNull(ipcInstance, nameof(ipcInstance));

        this.Ipc = ipcInstance;
        this.ClassName = className;
    }

    /// <summary>
    /// Gets the class name of the remote class.
    /// </summary>
    public string ClassName { get; }

    /// <summary>
    /// Gets the Ipc instance.
    /// </summary>
    protected internal ITwoWayIpc Ipc { get; private set; }

    /// <summary>
    /// Gets the Json serializer settings to use.
    /// </summary>
    protected internal JsonSerializerSettings JsonSettings { get; } = new()
    {
        TypeNameHandling = TypeNameHandling.All,
        TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple, // do not use ..., breaks NetCore Deserialization
        SerializationBinder = new NetClassicAndCoreBinder(),
    };

    /// <summary>
    /// Sets the specified ITwoWayIpc for use by this instance.
    /// </summary>
    /// <param name="ipc">Instance of an ITwoWayIpc interface to set.</param>
    /// <remarks>
    /// Sets the instance. Do not forget to update the corresponding ClassName.
    /// </remarks>
    public virtual void SetIpc(ITwoWayIpc ipc)
    {
        ArgumentGuard.ThrowIfNull(ipc, nameof(ipc));

        this.Ipc = ipc;
    }

    /// <summary>
    /// Binder to bind namespaces to new namespaces after adaptions in Evvovio (.NET 4.8) to
    /// new Evvovio(new platform) version. Only Evvovio types, plain values and collections of
    /// them are bound.
    /// </summary>
    private class NetClassicAndCoreBinder : DefaultSerializationBinder
    {
        private static readonly HashSet<Type> PlainTypes = new()
        {
            typeof(object), typeof(string), typeof(decimal), typeof(DateTime), typeof(DateTimeOffset), typeof(TimeSpan), typeof(Guid),
            typeof(Nullable<>), typeof(List<>), typeof(Dictionary<,>),
        };

        /// <inheritdoc />
        public override Type BindToType(string assemblyName, string typeName)
        {
            // serialised from .NET 4.8 to .NET core 5
            if (assemblyName == "mscorlib")
            {
                assemblyName = "System.Private.CoreLib";
            }
            else
            {
                // .NET core
                assemblyName = ReplaceStart(assemblyName, "Evvovio8.", "Evvovio.");
            }

            typeName = typeName.Replace("mscorlib", "System.Private.CoreLib", System.StringComparison.Ordinal);
            var type = base.BindToType(assemblyName, typeName);
            if (!IsAllowed(type))
            {
                throw new JsonSerializationException($"Type '{type}' is not allowed in a remote call.");
            }

            return type;
        }

        private static bool IsAllowed(Type type)
        {
            if (type.IsArray)
            {
                return IsAllowed(type.GetElementType());
            }

            if (type.IsConstructedGenericType)
            {
                return IsAllowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsAllowed);
            }

            return type.IsPrimitive || type.IsEnum || PlainTypes.Contains(type) || type.Assembly.GetName().Name.StartsWith("Evvovio.", StringComparison.Ordinal);
        }

        private static string ReplaceStart(string original, string searched, string replacement)
        {
            // if == false -> original didnt start with substring
            if (!original.StartsWith(searched, System.StringComparison.Ordinal))
            {
                return original;
            }

            return $"{replacement}{original[searched.Length..]}";
        }
    }
}
