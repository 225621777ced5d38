/*
 * Converts each component of a boxed Vector3 between radians and degrees on its own through
 * MathHelper, so a rotation can be edited in degrees and stored in radians.
 */
using Evergine.Mathematics;

namespace Evergine.Common.Attributes.Converters
{
    public class Vector3RadianToDegreeConverter : IConverter
    {
        public object Convert(object value)
        {
            // Starting from zero means a non-Vector3 input, or null, returns Vector3.Zero.
            Vector3 degree = Vector3.Zero;

            if (value is Vector3)
            {
                var vector = (Vector3)value;

                // Example: (π, π/2, 0) radians becomes (180, 90, 0) degrees.
                degree.X = MathHelper.ToDegrees(vector.X);
                degree.Y = MathHelper.ToDegrees(vector.Y);
                degree.Z = MathHelper.ToDegrees(vector.Z);
            }

            return degree;
        }

        public object ConvertBack(object value)
        {
            Vector3 radian = Vector3.Zero;

            if (value is Vector3)
            {
                var vector = (Vector3)value;

                radian.X = MathHelper.ToRadians(vector.X);
                radian.Y = MathHelper.ToRadians(vector.Y);
                radian.Z = MathHelper.ToRadians(vector.Z);
            }

            return radian;
        }
    }
}
