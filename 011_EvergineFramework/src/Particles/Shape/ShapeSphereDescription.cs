/*
 * Sphere emitter settings. Radius reads Size.X and writes it to all three axes, FromSurface is
 * made public, and FromCenter aliases the inherited FromNormal flag that orients particles
 * outward.
 */
using Evergine.Common.Attributes;
using Evergine.Framework.Particles.Enums;

namespace Evergine.Framework.Particles.Shape
{
    public class ShapeSphereDescription :
        ShapeDescription
    {
        public override EmitterShapes ShapeType => EmitterShapes.Sphere;

        public float Radius
        {
            get => this.Size.X;
            set => this.Size = new Mathematics.Vector3(value);
        }

        public new bool FromSurface { get => base.FromSurface; set => base.FromSurface = value; }
        public bool FromCenter { get => this.FromNormal; set => this.FromNormal = value; }

        public ShapeSphereDescription()
        {
        }
    }
}
