using Evergine.Common.Attributes;
using Evergine.Framework.Particles.Enums;

namespace Evergine.Framework.Particles.Shape
{
    /// <summary>
    /// Shape that emits from another entity's mesh. Which part of the mesh is used is set by
    /// EmissionSource.
    /// </summary>
    public class ShapeEntityDescription :
        ShapeDescription
    {
        public EntityEmitterType EmissionSource;

        public override EmitterShapes ShapeType => EmitterShapes.Entity;

        public ShapeEntityDescription()
        {
        }
    }
}
