using Evergine.Mathematics;

namespace Evergine.Common.Curves
{
    using Color = Graphics.Color;

    /// <summary>
    /// Color curve: keyframe values are blended with Color.Lerp. New keys are created as
    /// ColorKeyframe so they fit the typed Keyframes list. Ordering and caching come from the base
    /// class.
    /// </summary>
    public class ColorCurve : Curve<Color, ColorKeyframe>
    {
        /// <summary>
        /// Interpolates between the two given values.
        /// </summary>
        /// <param name="value1">Source value.</param>
        /// <param name="value2">Destination value.</param>
        /// <param name="amount">Lerp amount.</param>
        /// <returns>The result of linear interpolation of the specified parameters.</returns>
        protected override Color Lerp(Color value1, Color value2, float amount)
        {
            return Color.Lerp(value1, value2, amount);
        }

        /// <summary>
        /// Creates the key.
        /// </summary>
        /// <param name="lerp">The lerp.</param>
        /// <param name="value">The value.</param>
        /// <returns>The key frame.</returns>
        protected override ColorKeyframe CreateKey(float lerp, Color value)
        {
            return new ColorKeyframe { Lerp = lerp, Value = value };
        }
    }
}
