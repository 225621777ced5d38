/*
 * Wraps a delegate as a work action that finishes during its own Run call.
 */
using System;
using Evergine.Framework;

namespace Evergine.Components.WorkActions
{
    /// <summary>
    /// Runs an action and completes at once.
    /// </summary>
    public class ActionWorkAction : WorkAction
    {
        private readonly Action action;

        public ActionWorkAction(Action action, Scene scene = null)
            : base(scene)
        {
            this.action = action;
        }

        /// <inheritdoc/>
        protected override void OnRun()
        {
            this.action?.Invoke();
            // A null delegate still completes; a throwing one skips this and stays Running.
            this.PerformCompleted();
        }
    }
}
