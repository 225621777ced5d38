/*
 * Edge emitter settings. Length reads Size.X and writes the same value to all three axes, and
 * FromCenter aliases the inherited FromNormal flag.
 */
using Evergine.Common.Attributes;
using Evergine.Framework.Particles.Enums;

namespace Evergine.Framework.Particles.Shape
{
    public class ShapeEdgeDescription :
        ShapeDescription
    {
        public override EmitterShapes ShapeType => EmitterShapes.Edge;

        public float Length
        {
            get => this.Size.X;
            set => this.Size = new Mathematics.Vector3(value);
        }

        public bool FromCenter { get => this.FromNormal; set => this.FromNormal = value; }

        public ShapeEdgeDescription()
        {
        }
    }
}
