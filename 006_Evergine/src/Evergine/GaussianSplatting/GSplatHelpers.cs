using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Evergine.Mathematics;

namespace Evergine.GaussianSplatting
{
    /// <summary>
    /// Gaussian splat helper methods.
    /// </summary>
    public static class GSplatHelpers
    {
        /// <summary>
        /// A transformation for gaussian splatting: rotate 180 around {1,0,0} axis, to transform
        /// from the gaussian splats own coordinate system into the "normal" one.
        /// </summary>
        public static readonly Matrix4x4 FixTransform = Matrix4x4.CreateFromAxisAngle(Vector3.UnitX, MathHelper.ToRadians(180));

        /// <summary>
        /// Color with 16 bit half float precision per channel.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 2 * 4)]
        public struct ColorHalf
        {
            /// <summary>
            /// R
            /// </summary>
            [FieldOffset(0)]
            public ushort R;

            /// <summary>
            /// G
            /// </summary>
            [FieldOffset(2 * 1)]
            public ushort G;

            /// <summary>
            /// B
            /// </summary>
            [FieldOffset(2 * 2)]
            public ushort B;

            /// <summary>
            /// A
            /// </summary>
            [FieldOffset(2 * 3)]
            public ushort A;
        }

        /// <summary>
        /// Transform A.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 16)]
        public struct TransformA
        {
            /// <summary>
            /// Position.
            /// </summary>
            [FieldOffset(0)]
            public Vector3 P;

            /// <summary>
            /// QA.
            /// </summary>
            [FieldOffset(12)]
            public ushort A;

            /// <summary>
            /// QB.
            /// </summary>
            [FieldOffset(14)]
            public ushort B;
        }

        /// <summary>
        /// Transform B.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 8)]
        public struct TransformB
        {
            /// <summary>
            /// QX.
            /// </summary>
            [FieldOffset(0)]
            public ushort X;

            /// <summary>
            /// QY.
            /// </summary>
            [FieldOffset(2)]
            public ushort Y;

            /// <summary>
            /// QZ.
            /// </summary>
            [FieldOffset(4)]
            public ushort Z;

            /// <summary>
            /// QW.
            /// </summary>
            [FieldOffset(6)]
            public ushort W;
        }

        /// <summary>
        /// Convert a float number to half-float
        /// </summary>
        public static ushort FloatToHalf(float value)
        {
            // Use IEEE-754 HALF-FLOAT bit manipulation
            uint f = BitConverter.SingleToUInt32Bits(value);
            // Bit 31 of the float moves to bit 15, the half-float sign position.
            int sign = (int)((f >> 16) & 0x8000);
            // Rebias the exponent from 127 to 15 (127 - 15 = 112), so 1.0f with stored exponent
            // 127 gives 15.
            int exp = (int)((f >> 23) & 0xFF) - 112;
            int mant = (int)(f & 0x7FFFFF);
            // Too small for a normal half; values below 2^-24 flush to a signed zero.
            if (exp <= 0)
            {
                if (exp < -10)
                    return (ushort)sign;
                // Restore the implicit leading one, then shift right so the value becomes a
                // subnormal half; the low mantissa bits are truncated, not rounded.
                mant = (mant | 0x800000) >> (1 - exp);
                return (ushort)(sign | (mant >> 13));
            }
            else if (exp == 0x8F)
            {
                // An all-ones float exponent (255 - 112 = 0x8F) marks infinity when the mantissa
                // is zero.
                if (mant == 0) return (ushort)(sign | 0x7C00);
                // NaN keeps its top 10 mantissa bits; a NaN whose payload sits only in the low 13
                // bits comes out as infinity.
                return (ushort)(sign | 0x7C00 | (mant >> 13));
            }
            else if (exp > 0x1F)
            {
                // Finite values beyond the half range (exponent above 30) saturate to a signed
                // infinity.
                return (ushort)(sign | 0x7C00);
            }
            else
            {
                // Normal case: truncate the 23-bit mantissa to 10 bits; for example, 1.0f gives
                // 0x3C00.
                return (ushort)(sign | (exp << 10) | (mant >> 13));
            }
        }

        /// <summary>
        /// Lerp
        /// </summary>
        public static void Lerp(ref Vector3 a, ref Vector3 b, ref Vector3 t, out Vector3 r)
        {
            // Each axis has its own weight; t = 0 gives a and t = 1 gives b.
            r.X = a.X * (1f - t.X) + b.X * t.X;
            r.Y = a.Y * (1f - t.Y) + b.Y * t.Y;
            r.Z = a.Z * (1f - t.Z) + b.Z * t.Z;
        }

        /// <summary>
        /// Lerp
        /// </summary>
        public static void Lerp(ref Vector3 a, ref Vector3 b, ref Vector4 t, ref Vector4 r)
        {
            // Only X, Y and Z of r are written; r.W keeps its previous value.
            r.X = a.X * (1f - t.X) + b.X * t.X;
            r.Y = a.Y * (1f - t.Y) + b.Y * t.Y;
            r.Z = a.Z * (1f - t.Z) + b.Z * t.Z;
        }

        /// <summary>
        /// Packs a float in [0,1] into an integer with the specified bit precision.
        /// This is the main math helper for Pack111011.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint PackUnorm(float v, int bits)
        {
            // For example, with 10 bits the scale is 1023, so 0.5 rounds to 512
            // (MidpointRounding.ToEven on 511.5).
            uint scale = (1u << bits) - 1;
            return (uint)(MathF.Round(Math.Clamp(v, 0f, 1f) * scale));
        }

        /// <summary>
        /// Packs 3 normalized floats into an
        /// uint with bit lengths 11, 10, and 11.
        /// This is a fundamental utility for compressed XYZ normal vectors.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint Pack111011(float nx, float ny, float nz)
        {
            // Layout from the top bit: x in bits 21-31, y in bits 11-20, z in bits 0-10, 32 bits
            // in total.
            return (PackUnorm(nx, 11) << (10 + 11))
                 | (PackUnorm(ny, 10) << 11)
                 | PackUnorm(nz, 11);
        }

        /// <summary>
        /// Packs a quaternion using the "Smallest component" method.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint PackQuaternion(float x, float y, float z, float w)
        {
            // Normalize raw inputs
            Quaternion q = Quaternion.Normalize(new Quaternion(x, y, z, w));
            // Order is X, Y, Z, W; maxIndex 0..3 refers to this order.
            float[] comps = { q.X, q.Y, q.Z, q.W };

            // Find index of component with max abs value
            int maxIndex = Enumerable.Range(0, 4).Aggregate((m, i) => Math.Abs(comps[i]) > Math.Abs(comps[m]) ? i : m);

            // Ensure the omitted component (largest) is positive
            if (comps[maxIndex] < 0)
            {
                // q and -q are the same rotation, so flipping the sign loses nothing, and the
                // dropped component can be rebuilt as the positive square root.
                for (int i = 0; i < 4; i++) comps[i] = -comps[i];
            }

            // Packing
            // Constant: sqrt(2) * 0.5
            const float ONE_OVER_SQRT2 = 0.70710678118f;
            // The two-bit index ends up in bits 30-31 after three 10-bit shifts.
            uint result = (uint)maxIndex;

            // The three kept components are stored in X, Y, Z, W order with the largest skipped;
            // the first one ends up in the highest 10 bits.
            for (int i = 0; i < 4; i++)
            {
                if (i != maxIndex)
                {
                    // On a unit quaternion the non-largest components lie in [-1/sqrt2, 1/sqrt2];
                    // scaling by 1/sqrt2 and adding 0.5 maps them to [0, 1].
                    result = (result << 10) | PackUnorm(comps[i] * ONE_OVER_SQRT2 + 0.5f, 10);
                }
            }
            return result;
        }

#region Morton3/Hilbert3 encoding

        // https://en.wikipedia.org/wiki/Hilbert_curve#Applications_and_mapping_algorithms

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static ulong Rotr64(ulong x, int n)
        {
            // Masking keeps the shift count in 0..63, as the C# shift operator does.
            n &= 63;
            return (x >> n) | (x << (64 - n));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static ulong Rotl64(ulong x, int n)
        {
            n &= 63;
            return (x << n) | (x >> (64 - n));
        }

        /// <summary>
        /// Indexed by the low 7 bits of the rotated state; the 96 entries cover every index that
        /// lookup can produce.
        /// </summary>
        static readonly uint[] mortonToHilbertTable = [
            6, 536870917, 1610612737, 1073741831, 3758096385, 3221225484, 2147483653, 2684354574,
            1073741824, 2684354570, 1610612748, 2147483661, 536870916, 3221225486, 7, 3758096392,
            2147483673, 3758096410, 1610612763, 16, 2684354578, 3221225491, 1073741852, 536870941,
            1073741850, 1610612761, 536870936, 17, 2684354587, 2147483677, 3221225497, 3758096414,
            32, 1610612774, 3758096426, 2147483684, 536870946, 1073741859, 3221225516, 2684354605,
            2147483682, 1610612771, 2684354602, 1073741856, 3758096421, 42, 3221225518, 536870948,
            52, 3758096435, 536870962, 3221225528, 1610612789, 2147483700, 1073741878, 2684354620,
            1073741885, 536870972, 2684354619, 3221225530, 1610612792, 54, 2147483706, 3758096444,
            2147483723, 2684354629, 3758096456, 3221225543, 1610612815, 1073741900, 71, 536870990,
            3221225549, 2684354636, 536870987, 1073741898, 3758096460, 2147483727, 70, 1610612813,
            3221225560, 536870994, 3758096470, 81, 2684354652, 1073741910, 2147483731, 1610612818,
            3221225562, 3758096479, 2684354648, 2147483731, 536871003, 88, 1073741913, 1610612823
        ];

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static uint MortonToHilbert3D(uint mortonIndex, uint bits)
        {
            // Rotates the 30 Morton bits to the top of the 64-bit word so that each Rotl64 by 3
            // brings the next triple, most significant first, into the low bits.
            ulong hilbertIndex = Rotr64(mortonIndex, 3 * (int)bits);
            for (uint i = 0; i < bits; i++)
            {
                hilbertIndex = Rotl64(hilbertIndex, 3);
                // The table XOR replaces the low bits with the next state and output digit, and
                // the high bits keep collecting the result.
                hilbertIndex ^= mortonToHilbertTable[hilbertIndex & 127];
            }
            // The top 29 bits of the word are returned.
            return (uint)(hilbertIndex >> (32 - 3));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static uint Morton3(ref uint x, ref uint y, ref uint z)
        {
            // Spread the lower 10 bits so that each one occupies every third bit
            var part1By2 = (uint v) =>
            {
                v &= 0x000003ff;                  // v = ---- ---- ---- ---- ---- --98 7654 3210
                // Each step spreads the bits further apart: shift, merge, then mask off the bits
                // that should no longer be there.
                v = (v ^ (v << 16)) & 0xff0000ff; // v = ---- --98 ---- ---- ---- ---- 7654 3210
                v = (v ^ (v << 8)) & 0x0300f00f;  // v = ---- --98 ---- ---- 7654 ---- ---- 3210
                v = (v ^ (v << 4)) & 0x030c30c3;  // v = ---- --98 ---- 76-- --54 ---- 32-- --10
                v = (v ^ (v << 2)) & 0x09249249;  // v = ---- 9--8 --7- -6-- 5--4 --3- -2-- 1--0
                return v;
            };

            // Interleave order is z, y, x from the most significant bit, so x occupies bits 0, 3,
            // 6 and so on.
            return (part1By2(z) << 2) + (part1By2(y) << 1) + part1By2(x);
        }

        private static uint Hilbert3(ref uint x, ref uint y, ref uint z)
        {
            // Ten levels match the 10 bits per axis produced by Morton3.
            return MortonToHilbert3D(Morton3(ref x, ref y, ref z), 10);
        }

        /// <summary>
        /// Transform from v3 to a 30-bit 3D Morton number with 10 bits per axis.
        /// Values are mapped in {0,0,0} and {1023,1023,1023}.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint Morton3(ref Vector3 v, ref Vector3 min, ref Vector3 max)
        {
            // A zero extent on an axis divides by zero; the cast of the resulting NaN or infinity
            // to uint gives an unspecified value.
            Vector3 s = max - min;
            // Truncation, not rounding: only v equal to max maps to 1023. Points outside [min,
            // max] are not clamped, and part1By2 keeps only their low 10 bits.
            uint x = (uint)(((v.X - min.X) / s.X) * 1023);
            uint y = (uint)(((v.Y - min.Y) / s.Y) * 1023);
            uint z = (uint)(((v.Z - min.Z) / s.Z) * 1023);
            return Morton3(ref x, ref y, ref z);
        }

        /// <summary>
        /// Transform from v3 to a 30-bit 3D Hilbert number with 10 bits per axis.
        /// Values are mapped in {0,0,0} and {1023,1023,1023}.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint Hilbert3(ref Vector3 v, ref Vector3 min, ref Vector3 max)
        {
            // Same normalisation and edge cases as Morton3 above: a zero extent or a point outside
            // the box gives an unreliable axis value.
            Vector3 s = max - min;
            uint x = (uint)(((v.X - min.X) / s.X) * 1023);
            uint y = (uint)(((v.Y - min.Y) / s.Y) * 1023);
            uint z = (uint)(((v.Z - min.Z) / s.Z) * 1023);
            return Hilbert3(ref x, ref y, ref z);
        }

#endregion
    }
}
