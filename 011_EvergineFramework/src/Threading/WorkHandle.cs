/*
 * Runs one scheduled unit of work, either a single action or an indexed loop over a half-open
 * range, and tracks its completion with a countdown event. The scheduler calls SetInfo to arm a
 * handle, optionally adds dependent handles, and later calls Execute, which dispatches through a
 * cached static delegate and ends in Complete. Complete marks the handle done under the
 * scheduler's spin lock, queues its dependencies to the workers, signals the parent when asked,
 * and hands the handle back to the scheduler once its own count reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Evergine.Framework.Threading
{
    /// <summary>
    /// Holds the properties to schedule a work.
    /// </summary>
    public class WorkHandle : IDisposable
    {
        /// <summary>
        /// Created once, so each SetInfo call reuses these delegate instances instead of building
        /// new ones.
        /// </summary>
        private static Action<WorkHandle> ExecuteWorkDelegate = Execute;
        private static Action<WorkHandle> ExecuteForWorkDelegate = ExecuteFor;
        private static Action<WorkHandle> ExecuteEmptyWorkDelegate = ExecuteEmpty;

        /// <summary>
        /// Set by SetInfo; a null work item maps to ExecuteEmpty, so Execute still passes through
        /// Complete.
        /// </summary>
        private Action<WorkHandle> executeAction;

        private Action work;
        private Action<int> workIndexed;
        /// <summary>
        /// The range is half-open: a start of 2 and an end of 5 run indexes 2, 3 and 4.
        /// </summary>
        private int startIndex;
        private int endIndex;
        private WorkPriority priority;

        private readonly WorkScheduler scheduler;
        /// <summary>
        /// Starts at zero, so Wait returns at once on a handle that was never armed by SetInfo.
        /// </summary>
        private CountdownEvent countdownEvent;

        internal WorkHandle parent;
        internal bool parentWait;
        internal List<WorkHandle> dependencies;
        internal WorkState state;

        /// <summary>
        /// Gets the state of work.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public WorkState State => this.state;

        /// <summary>
        /// Gets the work priority.
        /// </summary>
        /// <value>
        /// The priority.
        /// </value>
        public WorkPriority Priority => this.priority;

        internal WorkHandle(WorkScheduler scheduler)
        {
            this.scheduler = scheduler;
            this.state = WorkState.Idle;
            this.countdownEvent = new CountdownEvent(0);
        }

        /// <summary>
        /// Waits the current thread until work is completed.
        /// </summary>
        public void Wait()
        {
            // Blocks until the count reaches zero; if the scheduler's token is cancelled,
            // CountdownEvent.Wait throws OperationCanceledException instead.
            this.countdownEvent.Wait(this.scheduler.CancellationToken.Token);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Recurses into every dependency still listed; Complete clears the list, so after
            // completion only this handle's own event is disposed.
            this.countdownEvent?.Dispose();
            this.countdownEvent = null;
            this.work = null;

            if (this.dependencies != null)
            {
                for (int i = 0; i < this.dependencies.Count; i++)
                {
                    var dependency = this.dependencies[i];
                    dependency.Dispose();
                }

                this.dependencies = null;
            }
        }

        internal void SetInfo(Action workItem, WorkPriority priority, WorkHandle parent, bool addCounter = false)
        {
            this.executeAction = workItem != null ? ExecuteWorkDelegate : ExecuteEmptyWorkDelegate;
            this.work = workItem;

            this.workIndexed = null;
            this.startIndex = 0;
            this.endIndex = 0;

            this.parent = parent;
            this.state = WorkState.InQueue;
            this.priority = priority;
            // True only when there is a parent and the caller asked for the count, so Complete
            // signals the parent only in that case.
            this.parentWait = parent != null & addCounter;
            // One count for this handle's own work, which Complete signals.
            this.countdownEvent.Reset(1);
        }

        internal void SetInfo(Action<int> workItem, int startIndex, int endIndex, WorkPriority priority, WorkHandle parent, bool addCounter = false)
        {
            this.executeAction = workItem != null ? ExecuteForWorkDelegate : ExecuteEmptyWorkDelegate;
            this.work = null;

            this.workIndexed = workItem;
            this.startIndex = startIndex;
            this.endIndex = endIndex;

            this.parent = parent;
            this.state = WorkState.InQueue;
            this.priority = priority;
            this.parentWait = parent != null & addCounter;
            this.countdownEvent.Reset(1);
        }

        internal void AddDependency(WorkHandle workHandle, bool addCounter = false)
        {
            if (this.dependencies == null)
            {
                this.dependencies = new List<WorkHandle>();
            }

            this.dependencies.Add(workHandle);

            if (addCounter)
            {
                // Two calls with addCounter raise the count from 1 to 3; Complete signals once,
                // leaving 2 that must be signalled elsewhere, such as by children whose parentWait
                // is set.
                this.countdownEvent.AddCount();
            }
        }

        /// <summary>
        /// Execute a work from the thread in which is called.
        /// </summary>
        public void Execute()
        {
            this.executeAction(this);
        }

        private static void ExecuteEmpty(WorkHandle workHandle)
        {
            workHandle.state = WorkState.InProgress;
            workHandle.Complete();
        }

        private static void Execute(WorkHandle workHandle)
        {
            workHandle.state = WorkState.InProgress;
            workHandle.work();
            workHandle.Complete();
        }

        private static void ExecuteFor(WorkHandle workHandle)
        {
            workHandle.state = WorkState.InProgress;
            // If start is not below end, no index runs, but the handle still completes.
            for (int i = workHandle.startIndex; i < workHandle.endIndex; i++)
            {
                workHandle.workIndexed(i);
            }

            workHandle.Complete();
        }

        private void Complete()
        {
            // Under the scheduler's lock, so a child scheduled meanwhile either sees Completed or
            // is in the list queued here.
            bool lockTaken = false;
            this.scheduler.spinLock.Enter(ref lockTaken);

            this.state = WorkState.Completed;
            this.work = null;

            // Dependencies start only now, after this work has finished; clearing the list keeps
            // them from being queued twice.
            if (this.dependencies != null)
            {
                for (int i = 0; i < this.dependencies.Count; i++)
                {
                    WorkHandle task = this.dependencies[i];
                    this.scheduler.EnqueueWorkToWorkers(task);
                }

                this.dependencies.Clear();
            }

            if (lockTaken)
            {
                this.scheduler.spinLock.Exit(useMemoryBarrier: true);
            }

            // Runs after the lock is released; the parent is handed back once the last of its
            // counts is signalled.
            if (this.parentWait && this.parent.countdownEvent.Signal())
            {
                this.scheduler.ReleaseWorkHandle(this.parent);
            }

            // The delegates are cleared before the release, so a handle returned to the scheduler
            // keeps no reference to the finished work.
            bool done = this.countdownEvent.Signal();
            this.work = null;
            this.workIndexed = null;

            if (done)
            {
                this.scheduler.ReleaseWorkHandle(this);
            }
        }
    }
}
