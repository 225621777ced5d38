using System;
using System.Collections.Generic;
using System.Linq;
using Evergine.Framework;
using Evergine.Framework.Services;

namespace Evergine.Components.WorkActions
{
    /// <summary>
    /// Base of the work actions: runs once, then ends Finished (completed or skipped) or Aborted
    /// (canceled), raising the matching event.
    /// </summary>
    public abstract class WorkAction : IWorkAction
    {
        protected WorkAction(Scene scene)
        {
            this.Scene = scene;
        }

        /// <inheritdoc/>
        public Scene Scene { get; }

        /// <inheritdoc/>
        public WorkActionState State { get; protected set; }

        /// <inheritdoc/>
        public virtual IEnumerable<IWorkAction> ChildActions => Enumerable.Empty<IWorkAction>();

        /// <inheritdoc/>
        public event Action<IWorkAction> Completed;

        /// <inheritdoc/>
        public event Action<IWorkAction> Canceled;

        /// <inheritdoc/>
        public event Action<IWorkAction> Skipped;

        /// <inheritdoc/>
        public void Run()
        {
            if (this.State != WorkActionState.None)
            {
                throw new InvalidOperationException($"A work action runs only once; this one is {this.State}.");
            }

            this.State = WorkActionState.Running;
            this.OnRun();
        }

        /// <inheritdoc/>
        public void Cancel()
        {
            if (this.State == WorkActionState.Running || this.State == WorkActionState.Waiting)
            {
                this.State = WorkActionState.Aborted;
                this.OnCancel();
                this.Canceled?.Invoke(this);
            }
        }

        /// <inheritdoc/>
        public bool TrySkip()
        {
            if (this.State != WorkActionState.Running && this.State != WorkActionState.Waiting)
            {
                return false;
            }

            this.OnSkip();
            this.Skipped?.Invoke(this);
            this.PerformCompleted();
            return true;
        }

        /// <summary>
        /// Starts the work.
        /// </summary>
        protected abstract void OnRun();

        /// <summary>
        /// Stops the work on cancel.
        /// </summary>
        protected virtual void OnCancel()
        {
        }

        /// <summary>
        /// Jumps to the end of the work on skip.
        /// </summary>
        protected virtual void OnSkip()
        {
        }

        /// <summary>
        /// Marks the action finished and raises Completed.
        /// </summary>
        protected void PerformCompleted()
        {
            if (this.State == WorkActionState.Running || this.State == WorkActionState.Waiting)
            {
                this.State = WorkActionState.Finished;
                this.Completed?.Invoke(this);
            }
        }
    }
}
