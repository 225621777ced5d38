namespace Evergine.Components.Animation
{
    /// <summary>
    /// A node of an animation blend tree: a clip, or a blend of clips, with its playback state.
    /// </summary>
    public abstract class AnimationBlendClip
    {
        /// <summary>
        /// Gets the time where the animation starts.
        /// </summary>
        public abstract float StartAnimationTime { get; }

        /// <summary>
        /// Gets the time where the animation ends.
        /// </summary>
        public abstract float EndAnimationTime { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the animation loops.
        /// </summary>
        public abstract bool Loop { get; set; }

        /// <summary>
        /// Gets or sets the play time.
        /// </summary>
        public abstract float PlayTime { get; set; }

        /// <summary>
        /// Gets the duration.
        /// </summary>
        public abstract float Duration { get; }

        /// <summary>
        /// Gets the framerate.
        /// </summary>
        public abstract float Framerate { get; }

        /// <summary>
        /// Gets or sets the playback rate.
        /// </summary>
        public abstract float PlaybackRate { get; set; }

        /// <summary>
        /// Updates the clip.
        /// </summary>
        /// <returns>The clip to play from now on.</returns>
        public abstract AnimationBlendClip UpdateClip();

        /// <summary>
        /// Initializes the clip.
        /// </summary>
        protected internal abstract void InitializeClip();
    }
}
