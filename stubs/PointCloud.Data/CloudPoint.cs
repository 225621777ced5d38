// Working replacement: one point as the readers, the writers and the renderer share it (20 bytes).
using System.Runtime.InteropServices;
using Evergine.Mathematics;

namespace PointCloud.Data
{
    /// <summary>
    /// A point laid out as a binary PCD record "x y z rgb label": readers and writers copy records
    /// byte for byte into and out of this struct, so the field order and sizes are fixed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CloudPoint
    {
        public Vector3 Position;

        /// <summary>
        /// Colour as 0x00RRGGBB in the low 24 bits; bit 31 set marks a deleted point.
        /// </summary>
        public uint RGBLabel;

        public uint Label;
    }
}
