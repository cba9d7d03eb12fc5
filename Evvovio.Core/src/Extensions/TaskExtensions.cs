using System.Threading.Tasks;

namespace Evvovio.Core.Extensions
{
    /// <summary>
    /// Provides extension methods for <see cref="Task"/>.
    /// </summary>
    public static class TaskExtensions
    {
        /// <summary>
        /// Notifies the developer that tasks are usually expected to be awaited.
        /// </summary>
        /// <param name="task">The task.</param>
        public static void DoNotAwait(this Task task)
        {
        }

        /// <summary>
        /// Notifies the developer that tasks are usually expected to be awaited.
        /// </summary>
        /// <typeparam name="T">The type of the Task's result.</typeparam>
        /// <param name="task">The task.</param>
        public static void DoNotAwait<T>(this Task<T> task)
        {
        }
    }
}
