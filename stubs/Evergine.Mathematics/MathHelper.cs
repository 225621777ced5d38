// Working replacement: scalar math helpers (angles in radians), written from its callers.
namespace Evergine.Mathematics
{
    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
        public const float PiOver2 = (float)(Math.PI / 2.0);
        public const float TwoPi = (float)(Math.PI * 2.0);

        public static float ToRadians(float degrees) => degrees * (Pi / 180f);

        public static float ToDegrees(float radians) => radians * (180f / Pi);

        public static double ToRadians(double degrees) => degrees * (Math.PI / 180.0);

        public static double ToDegrees(double radians) => radians * (180.0 / Math.PI);

        public static float Clamp(float value, float min, float max) => value < min ? min : (value > max ? max : value);

        public static float Lerp(float value1, float value2, float amount) => value1 + ((value2 - value1) * amount);

        public static float Min(float a, float b) => a < b ? a : b;

        public static float Max(float a, float b) => a > b ? a : b;

        // Number of blocks of size 'divisor' needed to cover 'value' (rounded up).
        public static uint DivideByMultiple(uint value, uint divisor) => (value + divisor - 1) / divisor;

        public static int NextPowerOfTwo(int value)
        {
            if (value <= 1)
            {
                return 1;
            }

            int p = 1;
            while (p < value)
            {
                p <<= 1;
            }

            return p;
        }
    }
}
