using System;
using System.Threading;
using System.Threading.Tasks;

namespace Evergine.Framework.Threading
{
    /// <summary>
    /// Starts work on the foreground (update) thread.
    /// </summary>
    public static class EvergineForegroundTask
    {
        /// <summary>
        /// Queues an action to run on the foreground thread.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>The task of the action.</returns>
        public static Task Run(Action action)
        {
            return Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.DenyChildAttach, ForegroundTaskScheduler.Foreground);
        }
    }
}
