/*
 * Four packed 32-bit words read straight from the vertex block, 16 bytes per vertex: position,
 * rotation, scale and color.
 */
using System.Runtime.InteropServices;

namespace Evergine.GaussianSplatting.GSplat.Formats.CompressedPLY;

/// <summary>
/// Representes a Compressed PLY vertex.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 16)]
public struct PLYPackedVertex
{
    [FieldOffset(0)] public uint PackedPosition;
    [FieldOffset(4)] public uint PackedRotation;
    [FieldOffset(8)] public uint PackedScale;
    [FieldOffset(12)] public uint PackedColor;
}
