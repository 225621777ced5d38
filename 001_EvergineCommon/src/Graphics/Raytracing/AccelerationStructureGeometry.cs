/*
 * Abstract base holding the flags shared by every acceleration-structure geometry kind.
 */
namespace Evergine.Common.Graphics.Raytracing
{
    public abstract class AccelerationStructureGeometry
    {
        public AccelerationStructureGeometryFlags Flags;
    }
}
