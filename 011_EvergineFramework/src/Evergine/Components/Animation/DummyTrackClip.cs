using Evergine.Common.IO;

namespace Evergine.Components.Animation
{
    /// <summary>
    /// A Dummy animation clip. It does nothing. It can be used as a place holder clip.
    /// </summary>
    public class DummyTrackClip : AnimationBlendClip
    {
        /// <inheritdoc />
        public override float StartAnimationTime => 0;

        /// <inheritdoc />
        public override float EndAnimationTime => 0;

        /// <inheritdoc />
        public override bool Loop { get; set; }

        /// <inheritdoc />
        public override float PlayTime { get => 0; set { } }

        /// <inheritdoc />
        public override float Duration => 0;

        /// <inheritdoc />
        public override float Framerate => 0;

        /// <inheritdoc />
        public override float PlaybackRate { get => 0; set { } }

        /// <inheritdoc />
        public override AnimationBlendClip UpdateClip()
        {
            // Returns itself on every update. All times and rates report zero and their setters
            // discard writes; only Loop stores what is assigned.
            return this;
        }

        /// <inheritdoc />
        protected internal override void InitializeClip()
        {
        }
    }
}
