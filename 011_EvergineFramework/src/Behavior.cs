using System;
using System.Linq;
using Evergine.Framework.Managers;

namespace Evergine.Framework
{
    /// <summary>
    /// A component updated every frame while it is active.
    /// </summary>
    public abstract class Behavior : Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Behavior"/> class.
        /// </summary>
        protected Behavior()
            : this(FamilyType.DefaultBehavior)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Behavior"/> class.
        /// </summary>
        /// <param name="family">The family of this behavior.</param>
        protected Behavior(FamilyType family)
        {
            this.Family = family;
            this.UpdateOrder = 0.5f;
        }

        /// <summary>
        /// Gets or sets the family; only the managers supporting it run this behavior.
        /// </summary>
        public FamilyType Family { get; set; }

        /// <summary>
        /// Gets or sets the update order: lower values run first.
        /// </summary>
        public float UpdateOrder { get; set; }

        /// <summary>
        /// Runs one update when active and started.
        /// </summary>
        /// <param name="gameTime">The time of this frame.</param>
        internal void BaseUpdate(TimeSpan gameTime)
        {
            if (!this.IsActivated || !this.IsStarted)
            {
                return;
            }

            try
            {
                this.Update(gameTime);
            }
            catch (Exception ex) when (!this.CaptureComponentException(ex))
            {
            }
        }

        /// <summary>
        /// Updates this behavior.
        /// </summary>
        /// <param name="gameTime">The time of this frame.</param>
        protected abstract void Update(TimeSpan gameTime);

        /// <inheritdoc/>
        internal override void OnStateActivated()
        {
            foreach (var manager in this.Managers?.OfType<BehaviorManager>() ?? Enumerable.Empty<BehaviorManager>())
            {
                if (manager.IsAttached)
                {
                    manager.AddBehavior(this);
                }
            }
        }

        /// <inheritdoc/>
        internal override void OnStateDeactivated()
        {
            foreach (var manager in this.Managers?.OfType<BehaviorManager>() ?? Enumerable.Empty<BehaviorManager>())
            {
                manager.RemoveBehavior(this);
            }
        }
    }
}
