/*
 * Defines sequential-layout structs for particle emission counters, emitter mesh geometry, forces
 * and the two halves of per-particle state. Most of them place a three-component vector beside one
 * four-byte scalar, so the fields fall into 16-byte groups.
 */
using System.Runtime.InteropServices;

namespace Evergine.Framework.Graphics.Computes
{
    [StructLayout(LayoutKind.Sequential)]
    public struct EmitCounters
    {
        public uint deadParticles;
    }

    /// <summary>
    /// Eight uints, so 32 bytes: an offset and a stride each for positions, normals and indices,
    /// then the vertex and triangle counts.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct EmitMeshInfo
    {
        public uint PositionOffset;
        public uint PositionStride;
        public uint NormalOffset;
        public uint NormalStride;
        public uint IndexOffset;
        public uint IndexStride;
        public uint NumOfVertices;
        public uint NumOfTriangles;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct EmitMeshVertexData
    {
        public Mathematics.Vector3 Position;
        public uint MeshIndex;
        public Mathematics.Vector3 Normal;
        /// <summary>
        /// Padding fills the last four bytes: 12 + 4 + 12 + 4 gives 32 bytes, two 16-byte groups.
        /// </summary>
        public float Padding;
    }

    /// <summary>
    /// Same field layout as EmitMeshVertexData, also 32 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct EntityMeshVertexData
    {
        public Mathematics.Vector3 Position;
        public uint MeshIndex;
        public Mathematics.Vector3 Normal;
        public float Padding;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ForceInfo
    {
        public Mathematics.Vector3 Position;
        public uint ForceType;
        public Mathematics.Vector3 Direction;
        public float RangeSqr;
        public uint Category;
        public float Strength;
        /// <summary>
        /// These flags are ints, so every field is four bytes and the struct totals 12 + 4 + 12 + 4
        /// + 4 × 4 = 48 bytes.
        /// </summary>
        public int RangeEnabled;
        public int DecayEnabled;
    }

    /// <summary>
    /// 48 bytes: position with angle, then tint, then velocity with size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ParticleStateA
    {
        public Mathematics.Vector3 Position;
        public float Angle;
        public Mathematics.Vector4 Tint;
        public Mathematics.Vector3 Velocity;
        public float Size;
    }

    /// <summary>
    /// Second half of the particle state, also 48 bytes: 12 + 4 + 16 + 4 × 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ParticleStateB
    {
        public Mathematics.Vector3 InitVelocity;
        public uint Seed;
        public Mathematics.Vector4 InitColor;
        public float InitSize;
        public float AngularSpeed;
        public float DeadTime;
        public float RemainingLerp;
    }

    /// <summary>
    /// Same field layout as ParticleStateA.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AttractedParticle
    {
        public Mathematics.Vector3 Position;
        public float Angle;
        public Mathematics.Vector4 Tint;
        public Mathematics.Vector3 Velocity;
        public float Size;
    }

    /// <summary>
    /// Same layout as ParticleStateB, with AngularVelocity in place of AngularSpeed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AttractedParticleB
    {
        public Mathematics.Vector3 InitVelocity;
        public uint Seed;
        public Mathematics.Vector4 InitColor;
        public float InitSize;
        public float AngularVelocity;
        public float DeadTime;
        public float RemainingLerp;
    }
}
