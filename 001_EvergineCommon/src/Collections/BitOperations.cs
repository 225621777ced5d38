namespace Evergine.Common.Collections;

/// <summary>
/// The bit queries of System.Numerics.BitOperations, which netstandard2.0 does not expose.
/// </summary>
internal static class BitOperations
{
    /// <summary>
    /// Counts the zero bits below the lowest set bit (32 for zero).
    /// </summary>
    public static int TrailingZeroCount(uint value)
    {
        if (value == 0)
        {
            return 32;
        }

        int count = 0;
        while ((value & 1) == 0)
        {
            value >>= 1;
            count++;
        }

        return count;
    }

    public static int TrailingZeroCount(int value) => TrailingZeroCount((uint)value);
}
