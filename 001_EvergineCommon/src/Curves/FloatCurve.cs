using Evergine.Mathematics;

namespace Evergine.Common.Curves
{
    /// <summary>
    /// Float curve: keyframe values are blended linearly. Ordering and caching come from the base
    /// class.
    /// </summary>
    public class FloatCurve : Curve<float, FloatKeyframe>
    {
        /// <inheritdoc />
        protected override float Lerp(float value1, float value2, float amount)
        {
            return MathHelper.Lerp(value1, value2, amount);
        }

        /// <inheritdoc />
        protected override FloatKeyframe CreateKey(float lerp, float value)
        {
            return new FloatKeyframe { Lerp = lerp, Value = value };
        }
    }

    /// <summary>
    /// Keyframe for float curve.
    /// </summary>
    public class FloatKeyframe : CurveKeyframe<float>
    {
    }
}
