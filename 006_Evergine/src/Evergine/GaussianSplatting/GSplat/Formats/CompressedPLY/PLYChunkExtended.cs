/*
 * Holds the same 48 bytes of bounds as PLYChunk, followed by minimum and maximum color at bytes 48
 * and 60, for 72 bytes in all. DecompressSplats reads the colors only when the chunk stride
 * reaches this size.
 */
using Evergine.Common.Graphics;
using Evergine.Mathematics;
using System.Runtime.InteropServices;

namespace Evergine.GaussianSplatting.GSplat.Formats.CompressedPLY;

/// <summary>
/// Represents a Compressed PLY chunk with extended information.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 72)]
public struct PLYChunkExtended
{
    [FieldOffset(0)] public Vector3 MinPosition;
    [FieldOffset(12)] public Vector3 MaxPosition;
    [FieldOffset(24)] public Vector3 MinScale;
    [FieldOffset(36)] public Vector3 MaxScale;
    [FieldOffset(48)] public Vector3 MinColor;
    [FieldOffset(60)] public Vector3 MaxColor;
}
