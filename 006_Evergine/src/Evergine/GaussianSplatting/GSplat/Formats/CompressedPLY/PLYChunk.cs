/*
 * Layout of one 48-byte chunk record: minimum and maximum position, then minimum and maximum
 * scale, each a 12-byte float3.
 */
using Evergine.Common.Graphics;
using Evergine.Mathematics;
using System.Runtime.InteropServices;

namespace Evergine.GaussianSplatting.GSplat.Formats.CompressedPLY;

/// <summary>
/// Represents a Compressed PLY chunk.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 48)]
public struct PLYChunk
{
    [FieldOffset(0)] public Vector3 MinPosition;
    [FieldOffset(12)] public Vector3 MaxPosition;
    [FieldOffset(24)] public Vector3 MinScale;
    [FieldOffset(36)] public Vector3 MaxScale;
}
