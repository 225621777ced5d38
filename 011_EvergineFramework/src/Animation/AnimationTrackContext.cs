using System;
using Evergine.Mathematics;
namespace Evergine.Framework.Animation
{
    /// <summary>
    /// Track state context
    /// </summary>
    public class AnimationTrackContext
    {
        /// <summary>
        /// Time of the track
        /// </summary>
        public float? Time;

        /// <summary>
        /// Loop count
        /// </summary>
        public int LoopCount;

        /// <summary>
        /// Gets or sets the position offset.
        /// </summary>
        /// <value>
        /// The position offset.
        /// </value>
        public Vector3 PositionOffset;
        /// <summary>
        /// The last root rotation sampled; identity means no previous sample.
        /// </summary>
        public Quaternion RotationOffset = Quaternion.Identity;
        public bool ListenKeyframeEvents = true;

        /// <summary>
        /// The last position sent to root motion
        /// </summary>
        public AnimationChannelContext RootChannelPositionContext;
        public AnimationChannelContext RootChannelRotationContext;

        /// <summary>
        /// Channels
        /// </summary>
        public AnimationChannelContext[] ChannelsContext;

        /// <summary>
        /// Scene nodes
        /// </summary>
        public Entity[] Nodes;

        /// <summary>
        /// Initialize the track
        /// </summary>
        /// <param name="track">Track</param>
        public void Initialize(AnimationClip track)
        {
            // Resize keeps the existing array's contents, but every slot is replaced with a new
            // context below. Nodes must be set before this call.
            Array.Resize(ref this.ChannelsContext, track.Channels.Count);

            for (int i = 0; i < this.ChannelsContext.Length; i++)
            {
                AnimationChannel channel = track.Channels[i];
                AnimationChannelContext context = new AnimationChannelContext();
                context.Initialize(this.Nodes, channel);
                this.ChannelsContext[i] = context;
            }
        }

        /// <summary>
        /// Reset the context state
        /// </summary>
        public void Reset()
        {
            // Reset loop count
            this.LoopCount = 0;

            // Reset last values sent to root motion and the tracks
            if (this.RootChannelPositionContext != null)
            {
                this.PositionOffset = Vector3.Zero;
                this.RotationOffset = Quaternion.Identity;
                this.RootChannelPositionContext.Reset();
            }

            // Sampling never creates the rotation context, so the rotation offset is reset
            // without it.
            this.RotationOffset = Quaternion.Identity;
            this.RootChannelRotationContext?.Reset();

            // This throws if Initialize was never called, because ChannelsContext is still null.
            for (int i = 0; i < this.ChannelsContext.Length; i++)
            {
                this.ChannelsContext[i].Reset();
            }
        }
    }
}
