using Evergine.Framework.Services;
using System;
using System.Collections.Generic;

namespace Evergine.Framework.Managers
{
    /// <summary>
    /// BehaviorManager class.
    /// </summary>
    /// <seealso cref="Evergine.Framework.SceneManager" />
    public class BehaviorManager : UpdatableSceneManager
    {
        /// <summary>
        /// The active list, kept sorted by UpdateOrder. It is only changed during Update, or directly by
        /// removal.
        /// </summary>
        private List<Behavior> behaviors;
        /// <summary>
        /// Behaviors added since the last Update. They are staged so the list iterated in Update is
        /// not modified by an add made during a behavior's update.
        /// </summary>
        private List<Behavior> pendingToAdd;

        /// <summary>
        /// Bit flags of the behavior families this manager runs. The default is
        /// FamilyType.AllBehaviors.
        /// </summary>
        private FamilyType supportedBehavior;

        /// <summary>
        /// Gets or sets the supported behaviors
        /// </summary>
        protected FamilyType SupportedBehavior 
        { 
            get
            {
                return this.supportedBehavior;
            }
            set
            {
                this.supportedBehavior = value;
            } 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BehaviorManager" /> class.
        /// </summary>
        public BehaviorManager()
            : base()
        {
            this.supportedBehavior = FamilyType.AllBehaviors;
            this.behaviors = new List<Behavior>();
            this.pendingToAdd = new List<Behavior>();
        }

        /// <summary>
        /// Sorts the behaviors.
        /// </summary>
        public void SortBehaviors()
        {
            // List.Sort is not stable, so behaviors with equal UpdateOrder may run in any relative order
            // across sorts.
            this.behaviors.Sort(delegate(Behavior b1, Behavior b2)
            {
                return b1.UpdateOrder.CompareTo(b2.UpdateOrder);
            });
        }

        /// <summary>
        /// Updates the specified game time.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public override void Update(TimeSpan gameTime)
        {
            // Pending behaviors are merged and the full list is re-sorted once per frame, only
            // when something was added.
            if (this.pendingToAdd.Count > 0)
            {
                for (var i = 0; i < this.pendingToAdd.Count; i++)
                {
                    this.behaviors.Add(this.pendingToAdd[i]);
                }

                this.SortBehaviors();

                this.pendingToAdd.Clear();
            }

            // Indexed loop over the live list. A removal during a behavior's update shifts the
            // indices, so the next behavior can be skipped for that frame.
            for (var i = 0; i < this.behaviors.Count; i++)
            {
                this.behaviors[i].BaseUpdate(gameTime);
            }
        }

        internal void AddBehavior(Behavior behavior)
        {
            this.InternalAddBehavior(behavior);
        }

        /// <summary>
        /// Adds the behavior.
        /// </summary>
        /// <param name="behavior">The behavior.</param>
        /// <exception cref="System.ArgumentNullException">behavior</exception>
        /// <exception cref="System.InvalidOperationException">The BehaviorManager is detached</exception>
        protected virtual void InternalAddBehavior(Behavior behavior)
        {
            if (!this.IsAttached)
            {
                // The current state is included in the message to show why the add was refused.
                throw new InvalidOperationException("The BehaviorManager is detached: " + this.State.ToString());
            }

            if (behavior == null)
            {
                throw new ArgumentNullException(nameof(behavior));
            }

            // Accepted if any of the behavior's family bits is supported.
            if ((this.supportedBehavior & behavior.Family) == 0)
            {
                //// The behavior doesn't support the process it belongs.
                return;
            }

            this.pendingToAdd.Add(behavior);
        }

        internal void RemoveBehavior(Behavior behavior)
        {
            this.InternalRemoveBehavior(behavior);
        }

        /// <summary>
        /// Removes the behavior.
        /// </summary>
        /// <param name="behavior">The behavior.</param>
        /// <exception cref="System.ArgumentNullException">behavior</exception>
        protected virtual void InternalRemoveBehavior(Behavior behavior)
        {
            // Removing from a detached manager is a silent no-op, whereas adding throws.
            if (!this.IsAttached)
            {
                return;
            }

            if (behavior == null)
            {
                throw new ArgumentNullException(nameof(behavior));
            }

            // Removal requires any of the family bits to be supported, the same as the add
            // check, so a behavior added through a partial match is removed here.
            if ((behavior.Family & this.supportedBehavior) == 0)
            {
                //// The behavior doesn't support the process it belongs.
                return;
            }

            // Removed from both lists, so a behavior added and removed within one frame never
            // runs.
            this.pendingToAdd.Remove(behavior);
            this.behaviors.Remove(behavior);
        }

        /// <summary>
        /// Called when [detached].
        /// </summary>
        protected override void OnDetached()
        {
            // Only the lists are cleared; the behaviors themselves are not notified.
            base.OnDetached();
            this.behaviors.Clear();
            this.pendingToAdd.Clear();
        }
    }
}
