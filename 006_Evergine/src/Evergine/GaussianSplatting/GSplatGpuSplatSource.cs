/*
 * Two sequential UInt4 values, 32 bytes per splat, kept in declaration order.
 */
using System.Runtime.InteropServices;
using Evergine.Common.Graphics;
using Evergine.Mathematics;

namespace Evergine.GaussianSplatting;

[StructLayout(LayoutKind.Sequential)]
internal struct GSplatGpuSplatSource
{
    public UInt4 TransformA;
    public UInt4 Attributes;
}
