namespace Evergine.Framework.Animation
{
    /// <summary>
    /// Base of the easing functions: a subclass gives the ease-in curve, and the mode derives the
    /// ease-out and ease-in-out forms from it.
    /// </summary>
    public abstract class EasingFunctionBase
    {
        /// <summary>
        /// The easing mode.
        /// </summary>
        public EasingMode EasingMode = EasingMode.EaseOut;

        /// <summary>
        /// Transforms a normalized time.
        /// </summary>
        /// <param name="normalizedTime">The time, from 0 to 1.</param>
        /// <returns>The eased progress.</returns>
        public double Ease(double normalizedTime)
        {
            switch (this.EasingMode)
            {
                case EasingMode.EaseIn:
                    return this.EaseInCore(normalizedTime);
                case EasingMode.EaseOut:
                    return 1.0 - this.EaseInCore(1.0 - normalizedTime);
                default:
                    return normalizedTime < 0.5 ?
                        this.EaseInCore(normalizedTime * 2.0) * 0.5 :
                        ((1.0 - this.EaseInCore((1.0 - normalizedTime) * 2.0)) * 0.5) + 0.5;
            }
        }

        /// <summary>
        /// The ease-in curve.
        /// </summary>
        /// <param name="normalizedTime">The time, from 0 to 1.</param>
        /// <returns>The progress.</returns>
        protected abstract double EaseInCore(double normalizedTime);
    }

    /// <summary>
    /// How an easing function applies its curve.
    /// </summary>
    public enum EasingMode
    {
        /// <summary>
        /// The curve as given.
        /// </summary>
        EaseIn,

        /// <summary>
        /// The curve mirrored in time and value.
        /// </summary>
        EaseOut,

        /// <summary>
        /// Ease-in for the first half, ease-out for the second.
        /// </summary>
        EaseInOut,
    }
}
