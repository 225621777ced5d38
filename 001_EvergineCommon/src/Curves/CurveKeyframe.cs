namespace Evergine.Common.Curves
{
    /// <summary>
    /// Curve keyframe
    /// </summary>
    public class CurveKeyframe<T>
    {
        /// <summary>
        /// The lerp value of the keyframe.
        /// </summary>
        public float Lerp;

        /// <summary>
        /// The value of the keyframe.
        /// </summary>
        public T Value;
    }
}
