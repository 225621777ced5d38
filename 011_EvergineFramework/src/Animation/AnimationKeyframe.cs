namespace Evergine.Framework.Animation
{
    /// <summary>
    /// A value of a curve at a given time.
    /// </summary>
    /// <typeparam name="T">The value type.</typeparam>
    public struct AnimationKeyframe<T>
    {
        /// <summary>
        /// The keyframe time, in seconds.
        /// </summary>
        public float Time;

        /// <summary>
        /// The keyframe value.
        /// </summary>
        public T Value;
    }
}
