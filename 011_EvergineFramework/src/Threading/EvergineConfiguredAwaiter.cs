/*
 * Lets code await a Task and choose where the rest of the method resumes: the default scheduler,
 * ForegroundTaskScheduler.Foreground or BackgroundTaskScheduler.Background. The non-generic struct
 * does the scheduling by handing the await continuation to Task.ContinueWith on the scheduler
 * chosen by its EvergineTaskContinueOn value. The generic struct wraps the same task in a
 * non-generic awaiter for that scheduling and reads the typed result from the task itself.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Evergine.Framework.Threading
{
    public struct EvergineConfiguredAwaiter : INotifyCompletion
    {
        private Task task;
        private EvergineTaskContinueOn continueOn;

        public EvergineConfiguredAwaiter(Task task, EvergineTaskContinueOn continueOn)
        {
            this.task = task;
            this.continueOn = continueOn;
        }

        /// <summary>
        /// Returning a copy of itself lets the struct act as both the awaitable and its awaiter.
        /// </summary>
        public EvergineConfiguredAwaiter GetAwaiter()
        {
            return this;
        }

        /// <summary>
        /// Always false, so every await goes through OnCompleted and resumes on the chosen
        /// scheduler, even when the task has already finished.
        /// </summary>
        public bool IsCompleted => false;

        [DebuggerNonUserCode]
        public void GetResult()
        {
            // Rethrows the task's own exception rather than an AggregateException; the
            // continuation lambdas ignore the antecedent, so faults surface only here.
            this.task.GetAwaiter().GetResult();
        }

        public void OnCompleted(Action continuation)
        {
            switch (this.continueOn)
            {
                case EvergineTaskContinueOn.Default:
                    this.task.ContinueWith(
                        _ =>
                        {
                            continuation();
                        },
                        CancellationToken.None,
                        TaskContinuationOptions.ExecuteSynchronously,
                        TaskScheduler.Default);
                    break;

                // HideScheduler makes code inside the continuation see the default scheduler as
                // current, so tasks it starts do not inherit the foreground scheduler.
                case EvergineTaskContinueOn.Foreground:
                    this.task.ContinueWith(
                        _ =>
                        {
                            continuation();
                        },
                        CancellationToken.None,
                        TaskContinuationOptions.HideScheduler | TaskContinuationOptions.ExecuteSynchronously,
                        ForegroundTaskScheduler.Foreground);
                    break;

                case EvergineTaskContinueOn.Background:
                    this.task.ContinueWith(
                        _ =>
                        {
                            continuation();
                        },
                        CancellationToken.None,
                        TaskContinuationOptions.HideScheduler | TaskContinuationOptions.ExecuteSynchronously,
                        BackgroundTaskScheduler.Background);
                    break;

                // Uses the same scheduler and options as the Default case, so both values resume
                // in the same way.
                case EvergineTaskContinueOn.ThreadPool:
                    this.task.ContinueWith(
                        _ =>
                        {
                            continuation();
                        },
                        CancellationToken.None,
                        TaskContinuationOptions.ExecuteSynchronously,
                        TaskScheduler.Default);
                    break;
            }
        }
    }

    public struct EvergineConfiguredAwaiter<T> : INotifyCompletion
    {
        private Task<T> task;
        private EvergineConfiguredAwaiter innerAwaiter;

        public EvergineConfiguredAwaiter(Task<T> task, EvergineTaskContinueOn continueOn)
        {
            this.task = task;
            // Passing the typed task lets the inner awaiter schedule the continuation without a
            // second copy of the switch.
            this.innerAwaiter = new EvergineConfiguredAwaiter(task, continueOn);
        }

        public EvergineConfiguredAwaiter<T> GetAwaiter()
        {
            return this;
        }

        public bool IsCompleted => this.innerAwaiter.IsCompleted;

        public T GetResult()
        {
            return this.task.GetAwaiter().GetResult();
        }

        public void OnCompleted(Action continuation)
        {
            this.innerAwaiter.OnCompleted(continuation);
        }
    }
}
