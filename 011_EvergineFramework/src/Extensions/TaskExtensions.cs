using System;
using System.Threading.Tasks;

namespace Evergine.Framework.Extensions;

/// <summary>
/// Helpers class with extensions methods for Task class.
/// </summary>
public static class TaskExtensions
{
    /// <summary>
    /// Helpers methods to ignore the cancellation of Tasks.
    /// </summary>
    /// <param name="task">Task.</param>
    /// <returns>Returns a continuation task that happens when the OperationCanceledException occurs.</returns>
    public static Task IgnoreCancellation(this Task task)
    {
        // The returned task finishes when the source task does; the continuation runs inline on
        // the thread that completes it.
        return task.ContinueWith(
            t =>
        {
            if (t.IsFaulted)
            {
                // Handle rethrows an AggregateException with the non-cancellation exceptions, so
                // real faults still fault the returned task; a task that was cancelled completes
                // normally.
                t.Exception.Handle(ex => ex is OperationCanceledException);
            }
        },
        TaskContinuationOptions.ExecuteSynchronously);
    }
}
