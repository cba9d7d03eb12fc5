using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Evvovio.Core.Extensions
{
    /// <summary>
    /// Provides extension methods for <see cref="object"/>.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Awaits the <see cref="toAwait"/> object if it's awaitable and returns
        /// the <c>Result</c> of the <c>Task</c>.
        ///
        /// Based on the awaitable defintion in the [C# 7.0 specification](https://blogs.msdn.microsoft.com/dotnet/2017/04/09/c-7-0-examples-task-based-asynchronous-pattern/).
        /// </summary>
        /// <param name="toAwait">The object to await.</param>
        /// <returns>The result of the task or if it's a non generic task invocation the task itself.</returns>
        public static async Task<object?> AwaitAndGetResultIfAwaitable(this object toAwait)
        {
            ArgumentGuard.ThrowIfNull(toAwait, nameof(toAwait));

            var toAwaitType = toAwait.GetType();
            // Task<T> also matches here, so this branch handles both the generic and the
            // non-generic task.
            if (toAwait is Task toAwaitTask)
            {
                await toAwaitTask.ConfigureAwait(false);

                // A non-generic Task has no Result property, so the finished task itself is
                // returned.
                if (!toAwaitType.IsGenericType)
                {
                    return toAwait;
                }

                // Result is read through reflection because T is unknown at compile time. The task
                // has already completed, so the read does not block.
                var resultProperty = toAwaitType.GetProperty(nameof(Task<object>.Result), BindingFlags.Instance | BindingFlags.Public);
                return resultProperty!.GetValue(toAwait);
            }

            // This matches only the non-generic ValueTask. ValueTask<T> is a different struct and
            // is handled in the block below.
            if (toAwait is ValueTask valueTask)
            {
                await valueTask.ConfigureAwait(false);

                return toAwait;
            }

            {
                if (toAwaitType.IsGenericType && toAwaitType.GetGenericTypeDefinition() == typeof(ValueTask<>))
                {
                    // AsTask is called once and the ValueTask is awaited only through that task,
                    // because a ValueTask must not be consumed twice. Result is then read from that
                    // task.
                    var asTask = toAwaitType.GetMethod(nameof(ValueTask<object>.AsTask))!.Invoke(toAwait, default) as Task;
                    if (asTask is null)
                    {
                        throw new InvalidOperationException("ValueTask could not be converted to Task");
                    }

                    await asTask.ConfigureAwait(false);

                    var resultProperty = asTask.GetType().GetProperty(nameof(Task<object>.Result), BindingFlags.Instance | BindingFlags.Public);
                    return resultProperty!.GetValue(asTask);
                }
            }

            // Objects that cannot be awaited are returned unchanged.
            return toAwait;
        }

        /// <summary>
        /// Determines whether the given <paramref name="item"/> is 'in' any of the following values.
        /// </summary>
        /// <typeparam name="T">The type of the object that gets examined.</typeparam>
        /// <param name="item">The <see cref="System.Object"/> that gets examined.</param>
        /// <param name="items">Possible Values.</param>
        /// <returns>
        ///   <c>true</c>, if the <paramref name="item"/> is <paramref name="items"/>; otherwise <c>false</c>.
        /// </returns>
        public static bool IsIn<T>(this T item, params T[] items)
        {
            // A null item throws even when items contains a null.
            ArgumentGuard.ThrowIfNull(item, nameof(item));
            ArgumentGuard.ThrowIfNull(items, nameof(items));

            // The comparison uses the default equality comparer for T.
            return items.Contains(item);
        }

        /// <summary>
        /// Chains up the tree of based on the given <paramref name="startingElement"/>.
        /// </summary>
        /// <typeparam name="T">The type of the <see cref="System.Object"/>.</typeparam>
        /// <param name="startingElement">The starting element.</param>
        /// <param name="chainingProperty">The chaining property.</param>
        /// <returns>The sequence of all elements that can be accessed over the <paramref name="chainingProperty"/>.</returns>
        public static IEnumerable<T> ChainTreeElements<T>(this T startingElement, Func<T, T?> chainingProperty)
            where T : class
        {
            ArgumentGuard.ThrowIfNull(chainingProperty, nameof(chainingProperty));

            // The tracker stops the walk when an element repeats, so a cyclic chain ends instead
            // of looping forever. The starting element is always yielded once.
            var tracker = new HashSet<T?> { startingElement };
            T element = startingElement!;
            do
            {
                yield return element;

                // Get next element and repeat
                element = chainingProperty.Invoke(element)!;
            }
            while (element != null && tracker.Add(element));
        }

        /// <summary>
        /// Gets a values of an object by the property path.
        /// </summary>
        /// <param name="item">The item where the <paramref name="propertyPath"/> starts at.</param>
        /// <param name="propertyPath">The property path.</param>
        /// <returns>The value at the point or <c>null</c> if one part of the <paramref name="propertyPath"/> was <c>null</c>.</returns>
        public static object? GetValueByPath(this object item, string propertyPath)
        {
            ArgumentGuard.ThrowIfNull(item, nameof(item));
            ArgumentGuard.ThrowIfNullOrEmpty(propertyPath, nameof(propertyPath));

            var result = item;
            // The property list is resolved from the runtime type of item, not from the static
            // type at the call site.
            var propertyPathElements = item
                .GetType()
                .GetPropertiesOfPath(propertyPath);

            foreach (var propertyPathElement in propertyPathElements)
            {
                // Stops at the first null in the chain and returns null; later properties are not
                // read.
                result = propertyPathElement!.GetValue(result);

                if (result == null)
                {
                    break;
                }
            }

            return result;
        }
    }
}
