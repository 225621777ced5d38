/*
 * Pixel formats and the size and colour-space queries on them. GetSizeInBits covers only
 * uncompressed formats. IsCompressed decides by numeric ranges of the enum, so it depends on
 * members keeping their values. GetBlockSize and IsGammaColorSpaceFormat read the member's name,
 * so they depend on names keeping their spelling. GetSizeInBytes combines block size, block bytes
 * and bits per pixel to size a whole region, including its depth and array slices.
 */
using System;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// Texture and render target formats. The first hundred members keep the DXGI numbering;
    /// formats with no DXGI counterpart follow from 115.
    /// </summary>
    public enum PixelFormat
    {
        /// <summary>
        /// Unknown is 0, which is also the value of an uninitialised field, and every size query
        /// treats it as having no bits.
        /// </summary>
        Unknown = 0,
        R32G32B32A32_Typeless = 1,
        R32G32B32A32_Float = 2,
        R32G32B32A32_UInt = 3,
        R32G32B32A32_SInt = 4,
        R32G32B32_Typeless = 5,
        R32G32B32_Float = 6,
        R32G32B32_UInt = 7,
        R32G32B32_SInt = 8,
        R16G16B16A16_Typeless = 9,
        R16G16B16A16_Float = 10,
        R16G16B16A16_UNorm = 11,
        R16G16B16A16_UInt = 12,
        R16G16B16A16_SNorm = 13,
        R16G16B16A16_SInt = 14,
        R32G32_Typeless = 15,
        R32G32_Float = 16,
        R32G32_UInt = 17,
        R32G32_SInt = 18,
        R32G8X24_Typeless = 19,
        D32_Float_S8X24_UInt = 20,
        R32_Float_X8X24_Typeless = 21,
        X32_Typeless_G8X24_UInt = 22,
        R10G10B10A2_Typeless = 23,
        R10G10B10A2_UNorm = 24,
        R10G10B10A2_UInt = 25,
        R11G11B10_Float = 26,
        R8G8B8A8_Typeless = 27,
        R8G8B8A8_UNorm = 28,
        R8G8B8A8_UNorm_SRgb = 29,
        R8G8B8A8_UInt = 30,
        R8G8B8A8_SNorm = 31,
        R8G8B8A8_SInt = 32,
        R16G16_Typeless = 33,
        R16G16_Float = 34,
        R16G16_UNorm = 35,
        R16G16_UInt = 36,
        R16G16_SNorm = 37,
        R16G16_SInt = 38,
        R32_Typeless = 39,
        D32_Float = 40,
        R32_Float = 41,
        R32_UInt = 42,
        R32_SInt = 43,
        R24G8_Typeless = 44,
        D24_UNorm_S8_UInt = 45,
        R24_UNorm_X8_Typeless = 46,
        X24_Typeless_G8_UInt = 47,
        R8G8_Typeless = 48,
        R8G8_UNorm = 49,
        R8G8_UInt = 50,
        R8G8_SNorm = 51,
        R8G8_SInt = 52,
        R16_Typeless = 53,
        R16_Float = 54,
        D16_UNorm = 55,
        R16_UNorm = 56,
        R16_UInt = 57,
        R16_SNorm = 58,
        R16_SInt = 59,
        R8_Typeless = 60,
        R8_UNorm = 61,
        R8_UInt = 62,
        R8_SNorm = 63,
        R8_SInt = 64,
        A8_UNorm = 65,
        R1_UNorm = 66,
        R9G9B9E5_SharedExp = 67,
        R8G8_B8G8_UNorm = 68,
        G8R8_G8B8_UNorm = 69,
        BC1_Typeless = 70,
        BC1_UNorm = 71,
        BC1_UNorm_SRgb = 72,
        BC2_Typeless = 73,
        BC2_UNorm = 74,
        BC2_UNorm_SRgb = 75,
        BC3_Typeless = 76,
        BC3_UNorm = 77,
        BC3_UNorm_SRgb = 78,
        BC4_Typeless = 79,
        BC4_UNorm = 80,
        BC4_SNorm = 81,
        BC5_Typeless = 82,
        BC5_UNorm = 83,
        BC5_SNorm = 84,
        B5G6R5_UNorm = 85,
        B5G5R5A1_UNorm = 86,
        B8G8R8A8_UNorm = 87,
        B8G8R8X8_UNorm = 88,
        R10G10B10_Xr_Bias_A2_UNorm = 89,
        B8G8R8A8_Typeless = 90,
        B8G8R8A8_UNorm_SRgb = 91,
        B8G8R8X8_Typeless = 92,
        B8G8R8X8_UNorm_SRgb = 93,
        BC6H_Typeless = 94,
        BC6H_Uf16 = 95,
        BC6H_Sf16 = 96,
        BC7_Typeless = 97,
        BC7_UNorm = 98,
        BC7_UNorm_SRgb = 99,
        /// <summary>
        /// Values 115 and 116 are uncompressed 16-bit formats. They sit below ETC2_R8G8B8_UNorm,
        /// which keeps them outside the open-ended last range that IsCompressed tests.
        /// </summary>
        B4_G4_R4_A4_UNorm = 115,
        R4_G4_B4_A4_UNorm = 116,
        /// <summary>
        /// Everything from this member to the end of the enum counts as compressed, because
        /// IsCompressed tests only format &gt;= this value. An uncompressed format appended later
        /// would therefore be reported as compressed.
        /// </summary>
        ETC2_R8G8B8_UNorm = 117,
        ETC2_R8G8B8A8_UNorm = 118,
        ETC2_R8G8B8A8_UNorm_SRgb = 119,
        EAC_R11_UNorm = 120,
        EAC_R11_SNorm = 121,
        EAC_R11G11_UNorm = 122,
        EAC_R11G11_SNorm = 123,
        PVRTC1_RGB_4BPP_UNorm = 124,
        PVRTC1_RGBA_4BPP_UNorm = 125,
        ASTC_4x4_UNorm = 126,
        ASTC_4x4_UNorm_SRgb = 127,
        ASTC_5x4_UNorm = 128,
        ASTC_5x4_UNorm_SRgb = 129,
        ASTC_5x5_UNorm = 130,
        ASTC_5x5_UNorm_SRgb = 131,
        ASTC_6x5_UNorm = 132,
        ASTC_6x5_UNorm_SRgb = 133,
        ASTC_6x6_UNorm = 134,
        ASTC_6x6_UNorm_SRgb = 135,
        ASTC_8x5_UNorm = 136,
        ASTC_8x5_UNorm_SRgb = 137,
        ASTC_8x6_UNorm = 138,
        ASTC_8x6_UNorm_SRgb = 139,
        ASTC_8x8_UNorm = 140,
        ASTC_8x8_UNorm_SRgb = 141,
        ASTC_10x5_UNorm = 142,
        ASTC_10x5_UNorm_SRgb = 143,
        ASTC_10x6_UNorm = 144,
        ASTC_10x6_UNorm_SRgb = 145,
        ASTC_10x8_UNorm = 146,
        ASTC_10x8_UNorm_SRgb = 147,
        ASTC_10x10_UNorm = 148,
        ASTC_10x10_UNorm_SRgb = 149,
        ASTC_12x10_UNorm = 150,
        ASTC_12x10_UNorm_SRgb = 151,
        ASTC_12x12_UNorm = 152,
        ASTC_12x12_UNorm_SRgb = 153,
        /// <summary>
        /// ASTC_4x4_Float keeps the ASTC_{w}x{h} naming, so GetBlockSize reads 4x4 from it and
        /// GetBlockSizeInBytes gives 16.
        /// </summary>
        ASTC_4x4_Float = 154,    }

    /// <summary>
    /// Per-format sizes and colour-space queries.
    /// </summary>
    public static class PixelFormatHelpers
    {
        /// <summary>
        /// Gets the bits per pixel of an uncompressed format (0 for block-compressed and unknown formats).
        /// </summary>
        public static uint GetSizeInBits(this PixelFormat format)
        {
            // Only uncompressed formats have cases; block-compressed formats, Unknown and any
            // unlisted value fall to 0. Formats with mixed channel widths are sized by their total
            // bits: D24_UNorm_S8_UInt is 24 + 8 = 32, and R11G11B10_Float is 11 + 11 + 10 = 32.
            switch (format)
            {
                case PixelFormat.Unknown:
                    return 0;
                // R1_UNorm is the only listed format below one byte per pixel, so callers that
                // work in bytes must round up.
                case PixelFormat.R1_UNorm:
                    return 1;
                case PixelFormat.R8_Typeless:
                case PixelFormat.R8_UNorm:
                case PixelFormat.R8_UInt:
                case PixelFormat.R8_SNorm:
                case PixelFormat.R8_SInt:
                case PixelFormat.A8_UNorm:
                    return 8;
                case PixelFormat.R8G8_Typeless:
                case PixelFormat.R8G8_UNorm:
                case PixelFormat.R8G8_UInt:
                case PixelFormat.R8G8_SNorm:
                case PixelFormat.R8G8_SInt:
                case PixelFormat.R16_Typeless:
                case PixelFormat.R16_Float:
                case PixelFormat.D16_UNorm:
                case PixelFormat.R16_UNorm:
                case PixelFormat.R16_UInt:
                case PixelFormat.R16_SNorm:
                case PixelFormat.R16_SInt:
                case PixelFormat.B5G6R5_UNorm:
                case PixelFormat.B5G5R5A1_UNorm:
                case PixelFormat.B4_G4_R4_A4_UNorm:
                case PixelFormat.R4_G4_B4_A4_UNorm:
                    return 16;
                case PixelFormat.R10G10B10A2_Typeless:
                case PixelFormat.R10G10B10A2_UNorm:
                case PixelFormat.R10G10B10A2_UInt:
                case PixelFormat.R11G11B10_Float:
                case PixelFormat.R8G8B8A8_Typeless:
                case PixelFormat.R8G8B8A8_UNorm:
                case PixelFormat.R8G8B8A8_UNorm_SRgb:
                case PixelFormat.R8G8B8A8_UInt:
                case PixelFormat.R8G8B8A8_SNorm:
                case PixelFormat.R8G8B8A8_SInt:
                case PixelFormat.R16G16_Typeless:
                case PixelFormat.R16G16_Float:
                case PixelFormat.R16G16_UNorm:
                case PixelFormat.R16G16_UInt:
                case PixelFormat.R16G16_SNorm:
                case PixelFormat.R16G16_SInt:
                case PixelFormat.R32_Typeless:
                case PixelFormat.D32_Float:
                case PixelFormat.R32_Float:
                case PixelFormat.R32_UInt:
                case PixelFormat.R32_SInt:
                case PixelFormat.R24G8_Typeless:
                case PixelFormat.D24_UNorm_S8_UInt:
                case PixelFormat.R24_UNorm_X8_Typeless:
                case PixelFormat.X24_Typeless_G8_UInt:
                case PixelFormat.R9G9B9E5_SharedExp:
                case PixelFormat.R8G8_B8G8_UNorm:
                case PixelFormat.G8R8_G8B8_UNorm:
                case PixelFormat.B8G8R8A8_UNorm:
                case PixelFormat.B8G8R8X8_UNorm:
                case PixelFormat.R10G10B10_Xr_Bias_A2_UNorm:
                case PixelFormat.B8G8R8A8_Typeless:
                case PixelFormat.B8G8R8A8_UNorm_SRgb:
                case PixelFormat.B8G8R8X8_Typeless:
                case PixelFormat.B8G8R8X8_UNorm_SRgb:
                    return 32;
                case PixelFormat.R16G16B16A16_Typeless:
                case PixelFormat.R16G16B16A16_Float:
                case PixelFormat.R16G16B16A16_UNorm:
                case PixelFormat.R16G16B16A16_UInt:
                case PixelFormat.R16G16B16A16_SNorm:
                case PixelFormat.R16G16B16A16_SInt:
                case PixelFormat.R32G32_Typeless:
                case PixelFormat.R32G32_Float:
                case PixelFormat.R32G32_UInt:
                case PixelFormat.R32G32_SInt:
                // Formats with a 32-bit value and an 8-bit stencil count as 64 bits, 24 of which
                // are the unused X24 bits shown in the names.
                case PixelFormat.R32G8X24_Typeless:
                case PixelFormat.D32_Float_S8X24_UInt:
                case PixelFormat.R32_Float_X8X24_Typeless:
                case PixelFormat.X32_Typeless_G8X24_UInt:
                    return 64;
                case PixelFormat.R32G32B32_Typeless:
                case PixelFormat.R32G32B32_Float:
                case PixelFormat.R32G32B32_UInt:
                case PixelFormat.R32G32B32_SInt:
                    return 96;
                case PixelFormat.R32G32B32A32_Typeless:
                case PixelFormat.R32G32B32A32_Float:
                case PixelFormat.R32G32B32A32_UInt:
                case PixelFormat.R32G32B32A32_SInt:
                    return 128;                default:
                    return 0;
            }
        }

        /// <summary>
        /// Gets whether the format stores blocks of texels rather than single pixels.
        /// </summary>
        public static bool IsCompressed(this PixelFormat format)
        {
            // Three ranges count as compressed: BC1 to BC5 (70 to 84), BC6H to BC7 (94 to 99), and
            // everything from ETC2_R8G8B8_UNorm (117) upward. The B5G6R5 to B8G8R8X8 formats (85
            // to 93) lie in the gap, so they stay uncompressed.
            return (format >= PixelFormat.BC1_Typeless && format <= PixelFormat.BC5_SNorm)
                || (format >= PixelFormat.BC6H_Typeless && format <= PixelFormat.BC7_UNorm_SRgb)
                || format >= PixelFormat.ETC2_R8G8B8_UNorm;
        }

        /// <summary>
        /// Gets the width and height in texels of one block (1x1 for uncompressed formats).
        /// </summary>
        public static (uint Width, uint Height) GetBlockSize(this PixelFormat format)
        {
            if (!format.IsCompressed())
            {
                // A 1x1 block makes the ceiling divisions in GetSizeInBytes leave width and height
                // unchanged.
                return (1, 1);
            }

            // For a defined value, Enum.ToString returns the member name, and the prefix test
            // below relies on that.
            var name = format.ToString();
            if (name.StartsWith("ASTC_", StringComparison.Ordinal))
            {
                // ASTC_{w}x{h}_...
                var dims = name.Substring(5, name.IndexOf('_', 5) - 5).Split('x');
                // For ASTC_10x8_UNorm the text between the first two underscores is "10x8", which
                // gives (10, 8).
                return (uint.Parse(dims[0]), uint.Parse(dims[1]));
            }

            // BC, ETC2, EAC and PVRTC 4bpp use 4x4 blocks.
            return (4, 4);
        }

        /// <summary>
        /// Gets the bytes of one block of a compressed format, or of one pixel of an uncompressed one
        /// (at least 1).
        /// </summary>
        public static uint GetBlockSizeInBytes(this PixelFormat format)
        {
            // Eight-byte blocks cover BC1, BC4, ETC2 RGB, EAC R11 and both 4bpp PVRTC formats; for
            // PVRTC that is 4 bits × 16 texels = 8 bytes.
            switch (format)
            {
                case PixelFormat.BC1_Typeless:
                case PixelFormat.BC1_UNorm:
                case PixelFormat.BC1_UNorm_SRgb:
                case PixelFormat.BC4_Typeless:
                case PixelFormat.BC4_UNorm:
                case PixelFormat.BC4_SNorm:
                case PixelFormat.ETC2_R8G8B8_UNorm:
                case PixelFormat.EAC_R11_UNorm:
                case PixelFormat.EAC_R11_SNorm:
                case PixelFormat.PVRTC1_RGB_4BPP_UNorm:
                case PixelFormat.PVRTC1_RGBA_4BPP_UNorm:
                    return 8;
                default:
                    if (format.IsCompressed())
                    {
                        // BC2, BC3, BC5, BC6H, BC7, ETC2 RGBA, EAC RG and every ASTC block.
                        return 16;
                    }

                    // For uncompressed formats the bits are divided by 8 and raised to at least 1.
                    // So R1_UNorm (1 bit) and Unknown (0 bits) both return 1, and R32G32B32_Float
                    // returns 12.
                    return Math.Max(1, format.GetSizeInBits() / 8);
            }
        }

        /// <summary>
        /// Gets the bytes needed by a region of the given size, rounding compressed formats up to whole blocks.
        /// </summary>
        public static uint GetSizeInBytes(this PixelFormat format, uint width, uint height, uint depth, uint arraySize)
        {
            (uint blockWidth, uint blockHeight) = format.GetBlockSize();
            // Ceiling division counts a partial block as a whole one, so BC1 at 10x6 gives 3 by 2
            // blocks. The Max turns a zero width or height into one block.
            uint blocksX = Math.Max(1, (width + blockWidth - 1) / blockWidth);
            uint blocksY = Math.Max(1, (height + blockHeight - 1) / blockHeight);
            uint slice;
            if (format.IsCompressed())
            {
                // Example: BC1 at 10x6 is 3 × 2 × 8 = 48 bytes per slice.
                slice = blocksX * blocksY * format.GetBlockSizeInBytes();
            }
            else
            {
                // Uncompressed rows are rounded up to whole bytes before being multiplied by the
                // height. R8G8B8A8_UNorm at 5x3 is (160 + 7) / 8 = 20 bytes per row and 60 per
                // slice, and R1_UNorm at width 10 is 2 bytes per row. On this path a zero width or
                // height gives a zero-byte slice.
                slice = ((width * format.GetSizeInBits()) + 7) / 8 * height;
            }

            // A depth or array size of 0 counts as 1. So six array slices of that 60-byte R8G8B8A8
            // example at depth 1 need 360 bytes.
            return slice * Math.Max(1, depth) * Math.Max(1, arraySize);
        }

        /// <summary>
        /// Gets whether the format stores colours in gamma (sRGB) space.
        /// </summary>
        public static bool IsGammaColorSpaceFormat(this PixelFormat format)
        {
            // The test matches the member name's suffix, so every format whose name ends in _SRgb
            // counts, including the R8G8B8A8, BC, B8G8R8A8/X8, ETC2 and ASTC sRGB variants. A
            // value with no named member turns into its number as text and returns false.
            return format.ToString().EndsWith("_SRgb", StringComparison.Ordinal);
        }
    }
}
