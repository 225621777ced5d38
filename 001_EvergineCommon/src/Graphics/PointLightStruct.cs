/*
 * Packs one point light into 32 bytes at fixed offsets, so each Vector3 and the float after it
 * fill one 16-byte slot.
 */
using System.Runtime.InteropServices;
using Evergine.Mathematics;

namespace Evergine.Common.Graphics
{
    [StructLayout(LayoutKind.Explicit, Size = 32)]
    public struct PointLightStruct
    {
        [FieldOffset(0)]
        public Vector3 Position;

        [FieldOffset(12)]
        public float Attenuation;

        [FieldOffset(16)]
        public Vector3 Color;

        [FieldOffset(28)]
        public float Falloff;
    }
}
