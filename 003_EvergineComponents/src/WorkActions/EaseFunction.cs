using System;

namespace Evergine.Components.WorkActions
{
    /// <summary>
    /// Easing of an animation's progress.
    /// </summary>
    public enum EaseFunction
    {
        /// <summary>
        /// Linear progress.
        /// </summary>
        None,

        /// <summary>
        /// Quartic ease in the first half, ease out in the second.
        /// </summary>
        QuarticInOut,
    }

    internal static class EaseFunctionExtensions
    {
        /// <summary>
        /// Maps a progress 0..1 through the ease.
        /// </summary>
        public static float Ease(this EaseFunction function, float t)
        {
            switch (function)
            {
                case EaseFunction.QuarticInOut:
                    return t < 0.5f ? 8 * t * t * t * t : 1 - ((float)Math.Pow((-2 * t) + 2, 4) / 2);
                default:
                    return t;
            }
        }
    }
}
