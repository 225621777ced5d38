/*
 * Holds one instance of a bottom-level structure for a top-level build, pairing it with a
 * transform, an ID, an eight-bit mask and a hit-group offset.
 */
using Evergine.Mathematics;
using System;

namespace Evergine.Common.Graphics.Raytracing
{
    public struct AccelerationStructureInstance
    {
        public AccelerationStructureInstanceFlags Flags;

        public Matrix4x4 Transform4x4;

        public uint InstanceID;

        public byte InstanceMask;

        public uint InstanceContributionToHitGroupIndex;

        public BottomLevelAS BottonLevel;
    }
}
