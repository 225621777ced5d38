/*
 * Vertex element formats map to their byte sizes through the GetSizeInBytes extension. Its switch
 * returns the size of one component times the component count: one byte for Byte and UByte, two
 * for Short and UShort, four for Float and UInt. Float16x3 takes two bytes per component. Each
 * normalized variant shares the case of its plain counterpart, so normalization never changes the
 * size.
 */
using System;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// Formats of a vertex element: component type, count (no digit means one) and whether
    /// integer components are normalized to [0, 1] or [-1, 1].
    /// </summary>
    public enum ElementFormat : byte
    {
        /// <summary>
        /// Members are numbered implicitly from 0 to 40 in this order and stored in a byte, so
        /// reordering them changes the stored values.
        /// </summary>
        Float,
        Float2,
        Float3,
        Float4,
        Byte,
        Byte2,
        Byte3,
        Byte4,
        ByteNormalized,
        Byte2Normalized,
        Byte3Normalized,
        Byte4Normalized,
        UByte,
        UByte2,
        UByte3,
        UByte4,
        UByteNormalized,
        UByte2Normalized,
        UByte3Normalized,
        UByte4Normalized,
        Short,
        Short2,
        Short3,
        Short4,
        ShortNormalized,
        Short2Normalized,
        Short3Normalized,
        Short4Normalized,
        UShort,
        UShort2,
        UShort3,
        UShort4,
        UShortNormalized,
        UShort2Normalized,
        UShort3Normalized,
        UShort4Normalized,
        UInt,
        UInt2,
        UInt3,
        UInt4,
        Float16x3,
    }

    /// <summary>
    /// Sizes of vertex element formats.
    /// </summary>
    public static class ElementFormatHelpers
    {
        /// <summary>
        /// Gets the size in bytes of one element of the given format.
        /// </summary>
        public static uint GetSizeInBytes(this ElementFormat format)
        {
            // Example: Short3 is three two-byte components, so 6, and UByte4Normalized is four
            // one-byte components, so 4.
            switch (format)
            {
                case ElementFormat.Byte:
                case ElementFormat.ByteNormalized:
                case ElementFormat.UByte:
                case ElementFormat.UByteNormalized:
                    return 1;
                case ElementFormat.Byte2:
                case ElementFormat.Byte2Normalized:
                case ElementFormat.UByte2:
                case ElementFormat.UByte2Normalized:
                case ElementFormat.Short:
                case ElementFormat.ShortNormalized:
                case ElementFormat.UShort:
                case ElementFormat.UShortNormalized:
                    return 2;
                // Three-byte formats return 3 exactly and are not padded to 4.
                case ElementFormat.Byte3:
                case ElementFormat.Byte3Normalized:
                case ElementFormat.UByte3:
                case ElementFormat.UByte3Normalized:
                    return 3;
                case ElementFormat.Float:
                case ElementFormat.Byte4:
                case ElementFormat.Byte4Normalized:
                case ElementFormat.UByte4:
                case ElementFormat.UByte4Normalized:
                case ElementFormat.Short2:
                case ElementFormat.Short2Normalized:
                case ElementFormat.UShort2:
                case ElementFormat.UShort2Normalized:
                case ElementFormat.UInt:
                    return 4;
                case ElementFormat.Short3:
                case ElementFormat.Short3Normalized:
                case ElementFormat.UShort3:
                case ElementFormat.UShort3Normalized:
                case ElementFormat.Float16x3:
                    return 6;
                case ElementFormat.Float2:
                case ElementFormat.Short4:
                case ElementFormat.Short4Normalized:
                case ElementFormat.UShort4:
                case ElementFormat.UShort4Normalized:
                case ElementFormat.UInt2:
                    return 8;
                case ElementFormat.Float3:
                case ElementFormat.UInt3:
                    return 12;
                case ElementFormat.Float4:
                case ElementFormat.UInt4:
                    return 16;
                // Every named member has a case, so only a value cast from a number outside the
                // enum reaches this throw.
                default:
                    throw new ArgumentOutOfRangeException(nameof(format), format, null);
            }
        }
    }
}
