/*
 * Converts a boxed double from radians to degrees and back through MathHelper, so an angle can be
 * shown in degrees and stored in radians.
 */
using Evergine.Mathematics;

namespace Evergine.Common.Attributes.Converters
{
    public class DoubleRadianToDegreeConverter : IConverter
    {
        public object Convert (object value)
        {
            if (value is double)
            {
                double radian = (double)value;
                return MathHelper.ToDegrees(radian);
            }

            // Any other input, null included, gives 0.0 instead of an exception.
            return 0.0;
        }

        public object ConvertBack (object value)
        {
            if (value is double)
            {
                double radian = (double)value;
                return MathHelper.ToRadians(radian);
            }

            return 0.0;
        }
    }
}
