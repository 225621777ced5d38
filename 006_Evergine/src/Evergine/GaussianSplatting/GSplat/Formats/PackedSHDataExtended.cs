/*
 * Overlays three byte components onto one 32-bit word, so a coefficient's R, G and B bytes can be
 * stored as a uint.
 */
using System.Runtime.InteropServices;

namespace Evergine.GaussianSplatting.GSplat.Formats;

[StructLayout(LayoutKind.Explicit, Size = 4)]
public struct PackedSHDataExtended
{
    [FieldOffset(0)] public byte X;
    [FieldOffset(1)] public byte Y;
    [FieldOffset(2)] public byte Z;
    [FieldOffset(2)] public byte Dummy;

    [FieldOffset(0)] public uint ToUInt;
}
