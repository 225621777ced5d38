/*
 * Holds the buffer, count, stride and offset that locate this geometry's entries.
 */
namespace Evergine.Common.Graphics.Raytracing
{
    public class AccelerationStructureAABBs : AccelerationStructureGeometry
    {
        public ulong Count;
        public Buffer AABBs;
        public uint Stride;
        public uint Offset;
    }
}
