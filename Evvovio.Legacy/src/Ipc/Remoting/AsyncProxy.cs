namespace Evvovio.Legacy.Ipc.Remoting;

using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Evvovio.Legacy.Arguments;
using Evvovio.Legacy.Ipc.Utilities;

/// <summary>
/// Provides remote methods calls to a remote system.
/// </summary>
/// <remarks>All commands are executed in asynchronous or "fire and forget" mode.</remarks>
/// <typeparam name="T">
/// The interface type containing methods which in turn shall be
/// used to call remote methods.
/// </typeparam>
/// <example>
/// <code>
/// var async = new AsyncProxy&lt;IEvvovio3Facade&gt;(ipc, "Evvovio3Facade");
/// async.ExecuteAsync(f => f.AddBriefbogen("B13c01t", "A", "Y", "description", "private", "public"));
/// </code>
/// Makes a remote call to the AddBriefbogen method of the IEvvovio3Facade instance in the
/// remote system.
/// </example>
[ComVisible(false)]
public class AsyncProxy<T>
{
    private readonly RemoteSender remote;

    /// <summary>
    /// Initializes a new instance of the <see cref="AsyncProxy&lt;T&gt;"/> class.
    /// </summary>
    /// <param name="remote">The remote interface.</param>
    public AsyncProxy(RemoteSender remote) => this.remote = remote;

    /// <summary>
    /// Executes the specified method asynchronously.
    /// </summary>
    /// <param name="function">Specifies a function whichs body (only a method call expression is allowed!) is called by the process remote interface.</param>
    /// <returns>None.</returns>
    /// <exception cref="System.InvalidOperationException">
    /// Only method call expressions are allowed, passed expression is
    /// <c>null</c> or of unknown method.
    /// </exception>
    public Task<TResult> ExecuteAsync<TResult>(Expression<Func<T, TResult>> function)
    {
        ArgumentGuard.ThrowIfNull(function, nameof(function));
        // The body must itself be a method call. When the method returns a value type but TResult
        // is object, the compiler wraps the call in a Convert node and this check rejects it.
        if (function.Body is not MethodCallExpression methodCallExpression)
            throw new InvalidOperationException();

        // Only the method and its argument values are taken from the expression. The object the
        // method is called on is never inspected.
        return GetExecutor(methodCallExpression).ExecuteAsync<TResult>();
    }

    /// <summary>
    /// Executes the specified method asynchronously.
    /// </summary>
    /// <param name="action">Specifies an action which body (only a method call expression is allowed!) is called by the process remote interface.</param>
    /// <returns>None.</returns>
    /// <exception cref="System.InvalidOperationException">
    /// Only method call expressions are allowed, passed expression is
    /// <c>null</c> or of unknown method.
    /// </exception>
    public Task ExecuteAsync(Expression<Action<T>> action)
    {
        ArgumentGuard.ThrowIfNull(action, nameof(action));
        if (action.Body is not MethodCallExpression methodCallExpression)
            throw new InvalidOperationException();

        return GetExecutor(methodCallExpression).ExecuteAsync();
    }

    private RemoteCallExecutor GetExecutor(MethodCallExpression methodCallExpression)
    {
        var methodInfo = methodCallExpression.Method;
        // This selects an overload by its position among same-named public methods of the
        // declaring type. For example, with Add(int) and Add(string), calling Add(string) may give
        // index 1. The receiver must list the overloads in the same order so the index picks the
        // same overload.
        var methodIndex = methodInfo.DeclaringType
            .GetMethods()
            .Where(x => x.Name == methodInfo.Name)
            .ToList()
            .IndexOf(methodInfo);

        var remoteCall = remote.Call(methodInfo.Name, methodIndex);

        var argumentIndex = 0;
        // Arguments are evaluated locally, when this method runs, and added in parameter order.
        // The remote side receives values, not expressions.
        foreach (var parameterInfo in methodInfo.GetParameters())
        {
            // A missing argument expression throws instead of sending null.
            if (methodCallExpression.Arguments[argumentIndex++] is var argumentExpression and not null)
                remoteCall.AddArgument(ExpressionUtilities.GetValue(argumentExpression));
            else
                throw new ArgumentException($"Argument is not a valid expression. [ {methodCallExpression} ]");
        }

        return remoteCall;
    }
}
