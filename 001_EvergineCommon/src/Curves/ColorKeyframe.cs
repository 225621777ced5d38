namespace Evergine.Common.Curves
{
    using Color = Graphics.Color;

    /// <summary>
    /// Keyframe for color curve.
    /// </summary>
    public class ColorKeyframe : CurveKeyframe<Color>
    {
    }
}
