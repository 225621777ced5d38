namespace Evergine.Framework.Animation
{
    /// <summary>
    /// Animation keyframe event
    /// </summary>
    public class AnimationKeyframeEvent
    {
        /// <summary>
        /// Keyframe time
        /// </summary>
        public float Time;

        /// <summary>
        /// Keyframe tag
        /// </summary>
        public string Tag;

        /// <summary>
        /// Keyframe value
        /// </summary>
        public string Value;

        public override string ToString()
        {
            // Tab-separated text used for display only; the value is not included.
            return $"{this.Tag}\t({this.Time})";
        }
    }
}
