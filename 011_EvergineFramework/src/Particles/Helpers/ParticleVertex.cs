/*
 * Sequential per-particle vertex holding position and size, tint, velocity and angle; this is 48
 * bytes with 12-byte Vector3 and 16-byte Vector4 fields.
 */
using Evergine.Mathematics;
using System.Runtime.InteropServices;

namespace Evergine.Framework.Particles.Helpers
{
    [StructLayout(LayoutKind.Sequential)]
    public struct ParticleVertex
    {
        public Vector3 Position;

        public float Size;

        public Vector4 Tint;

        public Vector3 Velocity;

        public float Angle;
    }
}
