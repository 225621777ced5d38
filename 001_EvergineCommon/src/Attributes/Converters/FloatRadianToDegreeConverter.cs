/*
 * Does the same radian and degree round trip for boxed floats only; any other input, a boxed
 * double included, falls through to 0f.
 */
using Evergine.Mathematics;

namespace Evergine.Common.Attributes.Converters
{
    public class FloatRadianToDegreeConverter : IConverter
    {
        public object Convert(object value)
        {
            if (value is float)
            {
                float radian = (float)value;
                return MathHelper.ToDegrees(radian);
            }

            return 0f;
        }

        public object ConvertBack(object value)
        {
            if (value is float)
            {
                float radian = (float)value;
                return MathHelper.ToRadians(radian);
            }

            return 0f;
        }
    }
}
