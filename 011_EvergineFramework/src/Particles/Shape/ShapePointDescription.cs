using Evergine.Framework.Particles.Enums;

namespace Evergine.Framework.Particles.Shape
{
    /// <summary>
    /// Point shape that emits from the origin and needs no size settings.
    /// </summary>
    public class ShapePointDescription :
        ShapeDescription
    {
        public override EmitterShapes ShapeType => EmitterShapes.Point;

        public ShapePointDescription()
        {
        }
    }
}
