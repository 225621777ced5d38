using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evergine.Common;

namespace Evergine.Framework.Threading
{
    /// <summary>
    /// A task scheduler that runs all of its task in a background thread.
    /// </summary>
    public class BackgroundTaskScheduler : TaskScheduler
    {
        /// <summary>
        /// Lazy and thread safe singleton instance.
        /// </summary>
        private static readonly Lazy<BackgroundTaskScheduler> instance = new Lazy<BackgroundTaskScheduler>(() => new BackgroundTaskScheduler(), LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// Gets a singleton instance of the <see cref="BackgroundTaskScheduler"/> class.
        /// </summary>
        public static BackgroundTaskScheduler Background => instance.Value;

        /// <summary>
        /// FIFO queue of pending tasks. It is guarded by locking the list itself, the same monitor
        /// GetScheduledTasks tries.
        /// </summary>
        private readonly List<Task> enqueuedTasks = new List<Task>();
        /// <summary>
        /// Set by QueueTask and reset by the worker before each drain. A task queued during a drain
        /// sets it again, so the next Wait returns at once.
        /// </summary>
        private readonly ManualResetEventSlim taskWaiterResetEvent = new ManualResetEventSlim();
        private Task backgroundTask;
        /// <summary>
        /// Written once on the worker thread. TryExecuteTaskInline compares against it so that
        /// every task of this scheduler runs on that one thread.
        /// </summary>
        private int backgroundTaskThreadId;

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundTaskScheduler"/> class.
        /// </summary>
        private BackgroundTaskScheduler()
        {
        }

        /// <summary>
        /// Configures the instance <see cref="BackgroundTaskScheduler"/> class.
        /// </summary>
        /// <param name="container">The Services container.</param>
        public void Configure(Container container)
        {
            // No worker thread is created on Web, so tasks queued to this scheduler never run
            // there. Repeated calls only warn again, because backgroundTask stays null.
            if (OperatingSystemHelper.IsOSPlatform(PlatformType.Web))
            {
                Trace.TraceWarning("BackgroundTaskScheduler can not be configured for Web platform. Any Task enqueued in it will not be executed.");
                return;
            }

            // Only one worker may exist, so a second call throws.
            if (this.backgroundTask != null)
            {
                throw new InvalidOperationException("The scheduler can be configured once.");
            }

            // We create a task that will listen for tasks scheduled in this Task Scheduler.
            // This task will be runned in a background (Long running) thread and it will have "access" to all tasks
            // scheduled in this TaskScheduler
            this.backgroundTask = Task.Factory.StartNew(this.StartBackgroundTask, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.AttachedToParent, TaskScheduler.Default);
        }

        private void StartBackgroundTask()
        {
            // Loops forever. LongRunning asks the default scheduler for a dedicated thread instead
            // of occupying a pool thread.
            this.backgroundTaskThreadId = Environment.CurrentManagedThreadId;

            while (true)
            {
                // Reset happens before draining, not after, so a Set from QueueTask that arrives
                // mid-drain is kept and no wakeup is lost.
                this.taskWaiterResetEvent.Reset();

                while (this.enqueuedTasks.Count > 0)
                {
                    Task task;

                    lock (this.enqueuedTasks)
                    {
                        // Taken from the front, so tasks run in queue order. TryExecuteTask
                        // returns false for a task already run inline, so it never runs twice.
                        task = this.enqueuedTasks[0];
                        this.enqueuedTasks.RemoveAt(0);
                    }

                    this.TryExecuteTask(task);
                }

                // Using this EventResetS, we wait until new tasks to be executed are enqueued
                // After that, it will resume the "while(true)"
                this.taskWaiterResetEvent.Wait();
            }
        }

        /// <summary>
        /// For debugger support only, generates an enumerable of <see cref="System.Threading.Tasks.Task"/> instances
        /// currently queued to the scheduler waiting to be executed.
        /// </summary>
        /// <returns>An array of System.Threading.Tasks.Task objects.</returns>
        protected override IEnumerable<Task> GetScheduledTasks()
        {
            bool lockTaken = false;

            try
            {
                // Never blocks, because this is called for debugger views. Throwing
                // NotSupportedException is the TaskScheduler convention for "cannot list now".
                Monitor.TryEnter(this.enqueuedTasks, ref lockTaken);

                if (lockTaken)
                {
                    return this.enqueuedTasks.ToArray();
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.enqueuedTasks);
                }
            }
        }

        /// <summary>
        /// Queues a <see cref="System.Threading.Tasks.Task"/> to be executed.
        /// </summary>
        /// <param name="task">The task to be executed.</param>
        protected override void QueueTask(Task task)
        {
            lock (this.enqueuedTasks)
            {
                this.enqueuedTasks.Add(task);
            }

            this.taskWaiterResetEvent.Set();
        }

        /// <summary>
        /// Attempts to execute the specified task on the current thread.
        /// </summary>
        /// <param name="task">The <see cref="System.Threading.Tasks.Task"/> to be executed.</param>
        /// <param name="taskWasPreviouslyQueued">A Boolean denoting whether the task argument was previously queued to the scheduler.</param>
        /// <returns>A Boolean that is true if task was successfully executed; otherwise, it is false.</returns>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Inlining is refused off the worker thread, so the task waits in the queue and still
            // runs on the worker.
            if (this.backgroundTaskThreadId != Environment.CurrentManagedThreadId)
            {
                return false;
            }

            if (taskWasPreviouslyQueued)
            {
                lock (this.enqueuedTasks)
                {
                    // If the worker already dequeued the task, Remove fails and returning false
                    // keeps it from running twice.
                    if (!this.enqueuedTasks.Remove(task))
                    {
                        return false;
                    }
                }
            }

            return this.TryExecuteTask(task);
        }
    }
}
