using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Evergine.Framework.Threading
{
    /// <summary>
    /// Task scheduler of the foreground (update) thread. Queued tasks run when the application
    /// executes them once per frame on that thread; a task started from the foreground thread itself
    /// may run inline.
    /// </summary>
    public class ForegroundTaskScheduler : TaskScheduler
    {
        private static readonly Lazy<ForegroundTaskScheduler> instance = new Lazy<ForegroundTaskScheduler>(() => new ForegroundTaskScheduler(), LazyThreadSafetyMode.ExecutionAndPublication);

        private readonly ConcurrentQueue<Task> queuedTasks = new ConcurrentQueue<Task>();
        private int foregroundThreadId = -1;

        /// <summary>
        /// Gets the foreground scheduler.
        /// </summary>
        public static ForegroundTaskScheduler Foreground => instance.Value;

        private ForegroundTaskScheduler()
        {
        }

        /// <summary>
        /// Runs the queued tasks on the calling thread, which is taken as the foreground thread.
        /// Tasks queued while running wait for the next call.
        /// </summary>
        public void ExecuteQueuedTasks()
        {
            this.foregroundThreadId = Thread.CurrentThread.ManagedThreadId;
            int count = this.queuedTasks.Count;
            for (int i = 0; i < count && this.queuedTasks.TryDequeue(out Task task); i++)
            {
                this.TryExecuteTask(task);
            }
        }

        /// <inheritdoc/>
        protected override void QueueTask(Task task)
        {
            this.queuedTasks.Enqueue(task);
        }

        /// <inheritdoc/>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return !taskWasPreviouslyQueued && Thread.CurrentThread.ManagedThreadId == this.foregroundThreadId && this.TryExecuteTask(task);
        }

        /// <inheritdoc/>
        protected override IEnumerable<Task> GetScheduledTasks() => this.queuedTasks.ToArray();
    }
}
