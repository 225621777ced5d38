using Evergine.Framework.Animation;
using Evergine.Framework;
using System;

namespace Evergine.Framework.Animation
{
    /// <summary>
    /// Pose state
    /// </summary>
    public class AnimationChannelContext
    {
        /// <summary>
        /// Entity that will be updated by this animation
        /// </summary>
        public Entity TargetEntity = null;

        /// <summary>
        /// Component that will be updated by this animation
        /// </summary>
        public Component TargetComponent = null;

        /// <summary>
        /// Target value of the track
        /// </summary>
        public object Value;

        /// <summary>
        /// Playback rate
        /// </summary>
        public float PlaybackRate = 1;

        /// <summary>
        /// Reset the context
        /// </summary>
        internal void Reset()
        {
            this.TargetEntity = null;
            this.TargetComponent = null;
            this.Value = null;
            this.PlaybackRate = 1;
        }

        /// <summary>
        /// If the curve, the updater or the nodes are missing, the target stays null, and the pose
        /// later does nothing when applied.
        /// </summary>
        internal void Initialize(Entity[] nodes, AnimationChannel channel)
        {
            if (channel.Curve == null || channel.PropertyUpdater == null || nodes == null)
            {
                return;
            }

            // Find entity
            this.TargetEntity = nodes[channel.NodeIndex];

            // Find component
            this.TargetComponent = this.TargetEntity?.FindComponent(channel.PropertyUpdater.Type, true);
        }
    }
}
