/*
 * Back easing returns t³ − t·a·sin(πt), so with Amplitude 1 and t = 0.5 it gives −0.375 before
 * rising to 1.
 */
using System;
using System.Linq;

namespace Evergine.Framework.Animation
{
    public class BackEase : EasingFunctionBase
    {
        public double Amplitude = 1.0f;

        protected override double EaseInCore(double normalizedTime)
        {
            // A negative amplitude is clamped to zero, which leaves a plain cubic.
            double amplitude = Math.Max(0d, Amplitude);
            return Math.Pow(normalizedTime, 3d) - normalizedTime * amplitude * Math.Sin((float)Math.PI * normalizedTime);
        }
    }
}
