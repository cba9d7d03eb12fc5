/*
 * Fluent helpers that configure a condition-based command. Each returns the same instance, typed
 * as its concrete class, so the calls can be chained right after construction.
 */
namespace Evvovio.UI.Wpf.Extensions;

using System;
using System.Linq;
using Evvovio.Core;
using Evvovio.Core.Conditions;
using Commands;
using Commands.Builder;
using JetBrains.Annotations;

/// <summary>
/// See http://www.codeproject.com/Articles/662054/WPF-Asynchronous-Commands
/// </summary>
public static class RelayCommandExtensions
{
    #region Methoden

    [PublicAPI]
    public static T WithCustomErrorHandler<T>(this T relayCommand, Action<Exception> customErrorhandler)
        where T: ConditionCommandBase
    {
        ArgumentGuard.ThrowIfNull(relayCommand, nameof(relayCommand));

        // Replaces any handler that was set before.
        relayCommand.ErrorHandler = customErrorhandler;

        return relayCommand;
    }

    [PublicAPI]
    public static T WithConditions<T>(this T relayCommand, params ICondition[] conditions)
        where T: ConditionCommandBase
    {
        ArgumentGuard.ThrowIfNull(relayCommand, nameof(relayCommand));
        ArgumentGuard.ThrowIfNull(conditions, nameof(conditions));

        // An empty array leaves the command untouched.
        if (!conditions.Any())
        {
            return relayCommand;
        }

        foreach (var condition in conditions)
        {
            // Conditions are appended, so repeated calls accumulate them and nothing is
            // deduplicated here.
            relayCommand.Conditions.Add(condition);
        }

        return relayCommand;
    }
    #endregion
}
