/*
 * Packs one spot light into 48 bytes in 16-byte slots; Direction's 12 bytes at offset 32 end at
 * 44, leaving 4 bytes of padding.
 */
using System.Runtime.InteropServices;
using Evergine.Mathematics;

namespace Evergine.Common.Graphics
{
    [StructLayout(LayoutKind.Explicit, Size = 48)]
    public struct SpotLightStruct
    {
        [FieldOffset(0)]
        public Vector3 Position;

        [FieldOffset(12)]
        public float ConeAngle;

        [FieldOffset(16)]
        public Vector3 Color;

        [FieldOffset(28)]
        public float Falloff;

        [FieldOffset(32)]
        public Vector3 Direction;
    }
}
