/*
 * Runs work items on a fixed set of worker threads, one per processor unless a count is given.
 * Schedule and For take WorkHandle objects from a shared free queue and fill each with its action,
 * parent and priority. They then pass the handle to EnqueueWorkToWorkers, which either attaches it
 * to a parent that has not completed or pushes it to the next worker in round-robin order. For
 * splits a range into one block per worker, and every block is parented to a single group handle.
 * The internal spinLock guards the free queue and the round-robin index, and ReleaseWorkHandle
 * puts handles back for reuse.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Evergine.Framework.Threading
{
    public class WorkScheduler : IDisposable
    {
        /// <summary>
        /// Number of handles created up front; each later growth doubles the pool.
        /// </summary>
        private const int DefaultWorkerPoolSize = 512;
        public static readonly WorkScheduler Instance = new WorkScheduler();
        public readonly int MaxThreadCount;
        internal readonly WorkerThread[] Workers;

        private bool disposed;
        private int nextThread;
        /// <summary>
        /// Kept mutable and not readonly because SpinLock is a struct whose Enter and Exit change
        /// its own state; a readonly field would lock a copy.
        /// </summary>
        internal SpinLock spinLock;
        private readonly Queue<WorkHandle> availableWorks;
        /// <summary>
        /// Total handles ever created; passing it to AddItemsToWorkPool doubles the pool, e.g. 512
        /// becomes 1024.
        /// </summary>
        private int workPoolCount;
        private bool stealingEnabled = true;
        /// <summary>
        /// Cancelled by Dispose; each worker loop checks it before taking more work.
        /// </summary>
        internal readonly CancellationTokenSource CancellationToken;

        #region Properties

        public bool StealingEnabled
        {
            get
            {
                return this.stealingEnabled;
            }

            // The value is also copied into every worker, because each worker reads only its own
            // flag when deciding whether to steal.
            set
            {
                this.stealingEnabled = value;

                for (int i = 0; i < this.Workers.Length; i++)
                {
                    this.Workers[i].StealingEnabled = value;
                }
            }
        }

        public int WorksAvailable => this.availableWorks.Count;

        #endregion Properties
        public WorkScheduler(int maxThreadCount = 0)
        {
            // Zero means one worker per processor, e.g. 8 workers on an eight-core machine.
            this.MaxThreadCount = maxThreadCount != 0 ? maxThreadCount : Environment.ProcessorCount;
            this.Workers = new WorkerThread[this.MaxThreadCount];

            this.availableWorks = new Queue<WorkHandle>();
            this.CancellationToken = new CancellationTokenSource();

            this.AddItemsToWorkPool(WorkScheduler.DefaultWorkerPoolSize);

            // All workers are constructed before any of them starts, so a running worker that
            // picks a random steal target from Workers never finds an empty slot.
            for (int i = 0; i < this.MaxThreadCount; i++)
            {
                WorkerThread worker = new WorkerThread(this, i);
                this.Workers[i] = worker;
            }

            for (int i = 0; i < this.MaxThreadCount; i++)
            {
                this.Workers[i].Start();
            }
        }

        ~WorkScheduler()
        {
            this.Dispose(false);
        }

        public WorkHandle For(
            int fromInclusive,
            int toExclusive,
            Action<int> action,
            WorkHandle parent = null,
            WorkPriority priority = WorkPriority.Normal)
        {
            bool lockTaken = false;
            this.spinLock.Enter(ref lockTaken);

            int total = toExclusive - fromInclusive;
            int blockSize = total / this.MaxThreadCount; // Should be an integer, no decimals
            // Worked example: 0 to 10 on 4 workers gives blockSize 2 and blockSizeRest 2, so the
            // blocks are [0,3), [3,6), [6,8) and [8,10).
            int blockSizeRest = total % this.MaxThreadCount;

            // For takes one group handle plus one handle per worker, so the pool must hold more
            // than MaxThreadCount handles; otherwise it doubles.
            if (this.availableWorks.Count <= this.MaxThreadCount)
            {
                this.AddItemsToWorkPool(this.workPoolCount);
            }

            WorkHandle groupHandle = this.availableWorks.Dequeue();
            // The group handle has no action of its own; the blocks name it as their parent, so
            // while it is not Completed, EnqueueWorkToWorkers attaches each block to it instead of
            // pushing the block to a worker.
            groupHandle.SetInfo(null, priority, parent, false);

            int fromBlock = fromInclusive;
            int toBlock = fromInclusive;
            for (int i = 0; i < this.MaxThreadCount; i++)
            {
                // The blockSizeRest is the tasks that cannot be assigned for all threads. This numbers are assigned judiciously at the first N iterations
                toBlock += blockSize + (i < blockSizeRest ? 1 : 0); 

                WorkHandle workItem = this.availableWorks.Dequeue();
                workItem.SetInfo(action, fromBlock, toBlock, priority, groupHandle, true);
                this.EnqueueWorkToWorkers(workItem);

                fromBlock = toBlock;
            }

            // The group is enqueued only after every block has been attached to it, so whoever
            // receives it already holds all of them.
            this.EnqueueWorkToWorkers(groupHandle);

            if (lockTaken)
            {
                this.spinLock.Exit();
            }

            return groupHandle;
        }

        public WorkHandle ForEach<T>(IList<T> list, Action<T> action, WorkHandle parent = null, WorkPriority priority = WorkPriority.Normal)
        {
            // The list is read by index inside each block as it runs, not copied here.
            return this.For(0, list.Count, i => action(list[i]), parent, priority);
        }

        public WorkHandle ForEach<T>(T[] array, Action<T> action, WorkHandle parent = null, WorkPriority priority = WorkPriority.Normal)
        {
            return this.For(0, array.Length, i => action(array[i]), parent, priority);
        }

        public WorkHandle Schedule(Action workItem, WorkHandle parent = null, WorkPriority priority = WorkPriority.Normal)
        {
            bool lockTaken = false;
            this.spinLock.Enter(ref lockTaken);

            // Schedule needs only one handle, so the pool grows only when the queue is empty.
            if (this.availableWorks.Count == 0)
            {
                this.AddItemsToWorkPool(this.workPoolCount);
            }

            WorkHandle handle = this.availableWorks.Dequeue();
            handle.SetInfo(workItem, priority, parent, false);

            this.EnqueueWorkToWorkers(handle);

            if (lockTaken)
            {
                this.spinLock.Exit(useMemoryBarrier: true);
            }

            return handle;
        }

        public void ResetStats()
        {
            for (int i = 0; i < this.Workers.Length; i++)
            {
                this.Workers[i].ResetStats();
            }
        }

        #region IDisposable Support
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal void EnqueueWorkToWorkers(WorkHandle workItem)
        {
            WorkerThread selectedThread;

            // An item whose parent has not completed is handed to that parent together with its
            // parentWait flag, and no worker receives it here.
            if (workItem.parent != null && workItem.parent.state != WorkState.Completed)
            {
                // Add depent to parent
                workItem.parent.AddDependency(workItem, workItem.parentWait);
                return;
            }

            // For, Schedule and WorkHandle.Complete call this under spinLock, which keeps the
            // parent check above and the round-robin index consistent.
            selectedThread = this.Workers[this.nextThread];
            // Round robin: with 4 workers the targets cycle 0, 1, 2, 3, 0.
            this.nextThread = (this.nextThread + 1) % this.MaxThreadCount;

            selectedThread.Push(workItem);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                // Cancellation comes first, so each worker loop exits at its next check of the
                // token.
                this.CancellationToken.Cancel();

                for (int i = 0; i < this.Workers.Length; i++)
                {
                    this.Workers[i].Dispose();
                }

                // Only handles currently sitting in the free queue are disposed here.
                while (this.availableWorks.Count > 0)
                {
                    this.availableWorks.Dequeue().Dispose();
                }
            }

            this.disposed = true;
        }
        #endregion
        /// <summary>
        /// Callers hold spinLock while calling this, except the constructor, which runs before any
        /// worker has started.
        /// </summary>
        private void AddItemsToWorkPool(int newItems)
        {
            this.workPoolCount += newItems;

            for (int i = 0; i < newItems; i++)
            {
                this.availableWorks.Enqueue(new WorkHandle(this));
            }
        }

        /// <summary>
        /// Returns a handle to the free queue under spinLock so For and Schedule can hand it out
        /// again; handles are reused, not recreated.
        /// </summary>
        internal void ReleaseWorkHandle(WorkHandle workHandle)
        {
            bool lockTaken = false;
            this.spinLock.Enter(ref lockTaken);

            this.availableWorks.Enqueue(workHandle);

            if (lockTaken)
            {
                this.spinLock.Exit(useMemoryBarrier: true);
            }
        }

    }
}
