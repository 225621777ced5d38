/*
 * Chains work actions, starting each child when the previous one raises Completed. RunNext is that
 * shared handler: it unhooks itself from the finished child, advances current and runs the next
 * child, or completes the sequence after the last. Cancel reaches only the child at current, while
 * skip runs and skips every remaining child in order.
 */
using System.Collections.Generic;
using Evergine.Framework.Services;

namespace Evergine.Components.WorkActions
{
    /// <summary>
    /// Runs its actions one after another; it completes when the last one does.
    /// </summary>
    public class SequenceWorkAction : WorkAction
    {
        private readonly List<IWorkAction> actions;
        /// <summary>
        /// Index of the running child: -1 before the first, the child count once all are done.
        /// </summary>
        private int current;

        public SequenceWorkAction(params IWorkAction[] actions)
            : base(actions.Length > 0 ? actions[0].Scene : null)
        {
            this.actions = new List<IWorkAction>(actions);
        }

        /// <inheritdoc/>
        public override IEnumerable<IWorkAction> ChildActions => this.actions;

        /// <inheritdoc/>
        protected override void OnRun()
        {
            // With no children the first RunNext moves current to 0 and completes at once.
            this.current = -1;
            this.RunNext(null);
        }

        /// <inheritdoc/>
        protected override void OnCancel()
        {
            if (this.current >= 0 && this.current < this.actions.Count)
            {
                this.actions[this.current].Cancel();
            }
        }

        /// <inheritdoc/>
        protected override void OnSkip()
        {
            for (; this.current < this.actions.Count; this.current++)
            {
                var action = this.actions[this.current];
                // Unhooking first stops each child's completion from starting the next one while
                // this loop drives them.
                action.Completed -= this.RunNext;
                if (action.State == WorkActionState.None)
                {
                    action.Run();
                }

                action.TrySkip();
            }
        }

        private void RunNext(IWorkAction completed)
        {
            if (completed != null)
            {
                completed.Completed -= this.RunNext;
            }

            if (this.State != WorkActionState.Running)
            {
                return;
            }

            this.current++;
            if (this.current >= this.actions.Count)
            {
                this.PerformCompleted();
                return;
            }

            var next = this.actions[this.current];
            next.Completed += this.RunNext;
            next.Run();
        }
    }
}
