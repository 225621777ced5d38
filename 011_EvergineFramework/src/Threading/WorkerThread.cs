/*
 * Each worker owns a lock-guarded stack of handles and runs a long-running loop. The loop pops
 * from its own stack first, then tries to steal from one random other worker, and blocks on a
 * ManualResetEvent when both come up empty. The scheduler calls Push to add work, which signals
 * the event when the stack gains an item; Pop and Steal reset the event when they find the stack
 * empty. WorkCount and StealCount are plain counters that ResetStats clears.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Evergine.Framework.Threading
{
    internal class WorkerThread : IDisposable
    {

        private bool disposed;
        private readonly int threadId;
        private readonly WorkScheduler scheduler;
        private int workCount;
        /// <summary>
        /// Counts Steal calls that other workers make on this worker, including those that found
        /// the stack empty.
        /// </summary>
        private int stealCount;
        /// <summary>
        /// LIFO: Pop and Steal both take the most recently pushed handle.
        /// </summary>
        private readonly Stack<WorkHandle> works;
        private SpinLock spinLock;
        private readonly ManualResetEvent manualResetEvent;
        private readonly Random random;

        private bool stealingEnabled = true;

        internal Task workerTask;

        public int WorkCount => this.workCount;

        public int StealCount => this.stealCount;

        public bool StealingEnabled
        {
            get
            {
                return this.stealingEnabled;
            }

            set
            {
                this.stealingEnabled = value;
            }
        }

        public WorkerThread(WorkScheduler scheduler, int threadId)
        {
            this.threadId = threadId;
            this.scheduler = scheduler;
            this.works = new Stack<WorkHandle>();
            this.spinLock = new SpinLock();
            this.manualResetEvent = new ManualResetEvent(false);
            this.random = new Random();
        }

        ~WorkerThread()
        {
            this.Dispose(false);
        }

        public void Start()
        {
            // LongRunning asks for a dedicated thread, since this loop blocks on the event and
            // runs until cancellation.
            this.workerTask = Task.Factory.StartNew(
                this.ProcessWorkItems,
                this.scheduler.CancellationToken.Token,
                TaskCreationOptions.LongRunning);
        }

        public void Push(WorkHandle workHandle)
        {
            bool lockTaken = false;
            this.spinLock.Enter(ref lockTaken);
            this.works.Push(workHandle);
            // Only the push that takes the stack from empty to one item signals. The event is
            // reset only under this lock and only when the stack is empty, so it stays set as long
            // as items remain.
            if (this.works.Count == 1)
            {
                this.manualResetEvent.Set();
            }

            if (lockTaken)
            {
                this.spinLock.Exit(useMemoryBarrier: true);
            }
        }

        #region IDisposable Support
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                // The event is released only on explicit disposal, not from the finalizer.
                this.manualResetEvent.Dispose();
            }

            this.disposed = true;
        }
        #endregion

        private WorkHandle Pop()
        {
            WorkHandle handle = null;
            bool lockTaken = false;
            this.spinLock.Enter(ref lockTaken);
            if (this.works.Count > 0)
            {
                handle = this.works.Pop();
            }
            else
            {
                // The reset happens under the same lock as Push's Set, so a push cannot land
                // between the empty check and the reset and leave the worker asleep with work
                // queued.
                this.manualResetEvent.Reset();
            }

            if (lockTaken)
            {
                this.spinLock.Exit(useMemoryBarrier: true);
            }

            return handle;
        }

        private WorkHandle Steal()
        {
            WorkHandle handle = null;
            bool lockTaken = false;
            this.spinLock.Enter(ref lockTaken);
            if (this.works.Count > 0)
            {
                handle = this.works.Pop();
            }
            else
            {
                this.manualResetEvent.Reset();
            }
            this.stealCount++;

            if (lockTaken)
            {
                this.spinLock.Exit(useMemoryBarrier: true);
            }

            return handle;
        }

        private WorkHandle StealFromOtherThread()
        {
            if (this.stealingEnabled)
            {
                // Random.Next never returns a negative number, so the modulo always gives a valid
                // index; e.g. with 4 workers a draw of 13 picks worker 1.
                WorkerThread selectedThread = this.scheduler.Workers[this.random.Next() % this.scheduler.MaxThreadCount];
                // Drawing itself means no steal this round; with a single worker no steal ever
                // happens.
                if (selectedThread != this)
                {
                    return selectedThread.Steal();
                }
            }

            return null;
        }

        private void ProcessWorkItems(object state)
        {
            while (!this.scheduler.CancellationToken.IsCancellationRequested)
            {
                // Own work first, then one steal attempt from a single randomly chosen worker.
                WorkHandle workHandle = this.Pop() ?? this.StealFromOtherThread();

                if (workHandle != null)
                {
                    this.workCount++;
                    workHandle.Execute();
                    continue;
                }

                // Blocks until Push signals this worker's own event; work queued on other workers
                // does not wake it.
                this.manualResetEvent.WaitOne();
            }
        }

        internal void ResetStats()
        {
            this.stealCount = 0;
            this.workCount = 0;
        }
    }
}
