/*
 * Value n maps to 2^n samples: Count8 is 3, and 2^3 = 8.
 */
namespace Evergine.Common.Graphics
{
    public enum TextureSampleCount : byte
    {
        None = 0,
        Count2 = 1,
        Count4 = 2,
        Count8 = 3,
        Count16 = 4,
        Count32 = 5
    }
}
