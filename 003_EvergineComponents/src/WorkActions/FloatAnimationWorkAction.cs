/*
 * Interpolates a float over time and hands each eased value to the callback. Run sends the start
 * value and registers with the scene's WorkActionsManager, which calls Update every frame until
 * Update sees the end, deregisters and completes. Cancel deregisters with no final value; skip
 * deregisters and sends the end value.
 */
using System;
using Evergine.Framework;
using Evergine.Framework.Services;

namespace Evergine.Components.WorkActions
{
    /// <summary>
    /// Animates a float from one value to another over a duration, eased, calling the update
    /// action with each value; it is advanced by the frames of the owner entity's scene.
    /// </summary>
    public class FloatAnimationWorkAction : WorkAction, IUpdatableWorkAction
    {
        private readonly float from;
        private readonly float to;
        private readonly TimeSpan duration;
        private readonly EaseFunction ease;
        private readonly Action<float> update;
        private TimeSpan elapsed;

        public FloatAnimationWorkAction(Entity owner, float from, float to, TimeSpan duration, EaseFunction ease, Action<float> update)
            : base(owner?.Scene)
        {
            this.from = from;
            this.to = to;
            this.duration = duration;
            this.ease = ease;
            this.update = update;
        }

        /// <inheritdoc/>
        public void Update(TimeSpan gameTime)
        {
            // The manager updates a copy of its list, so an action canceled or skipped earlier in
            // the same frame can still arrive here.
            if (this.State != WorkActionState.Running)
            {
                return;
            }

            this.elapsed += gameTime;
            // A non-positive duration ends on the first update. Example: duration 2 s and elapsed
            // 0.5 s give t 0.25, which QuarticInOut eases to 8 × 0.25⁴ = 0.03125.
            float t = this.duration > TimeSpan.Zero ? Math.Min(1f, (float)(this.elapsed.TotalSeconds / this.duration.TotalSeconds)) : 1f;
            this.update?.Invoke(this.from + ((this.to - this.from) * this.ease.Ease(t)));

            if (t >= 1f)
            {
                WorkActionsManager.Remove(this);
                this.PerformCompleted();
            }
        }

        /// <inheritdoc/>
        protected override void OnRun()
        {
            this.elapsed = TimeSpan.Zero;
            this.update?.Invoke(this.from);
            WorkActionsManager.Add(this);
        }

        /// <inheritdoc/>
        protected override void OnCancel()
        {
            WorkActionsManager.Remove(this);
        }

        /// <inheritdoc/>
        protected override void OnSkip()
        {
            WorkActionsManager.Remove(this);
            this.update?.Invoke(this.to);
        }
    }
}
