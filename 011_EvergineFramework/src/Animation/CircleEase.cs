/*
 * Circular ease-in returns 1 − √(1 − t²) with t clamped to [0, 1], so 0.5 maps to about 0.134.
 */
using System;
using System.Linq;

namespace Evergine.Framework.Animation
{
    public class CircleEase : EasingFunctionBase
    {
        protected override double EaseInCore(double normalizedTime)
        {
            normalizedTime = Math.Max(0d, Math.Min(1d, normalizedTime));
            return 1 - Math.Sqrt(1 - normalizedTime * normalizedTime);
        }
    }
}
