/*
 * Four sequential UInt4 groups, 64 bytes per splat, kept in declaration order by the sequential
 * layout.
 */
using System.Runtime.InteropServices;
using Evergine.Common.Graphics;
using Evergine.Mathematics;

namespace Evergine.GaussianSplatting;

[StructLayout(LayoutKind.Sequential)]
internal struct GSplatGpuSHSource
{
    public UInt4 SH1To3;
    public UInt4 SH4To7;
    public UInt4 SH8To11;
    public UInt4 SH12To15;
}
