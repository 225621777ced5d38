/*
 * Box emitter settings. Re-exposes the base Size as a public three-axis extent and maps FromCenter
 * onto the inherited FromNormal flag, which starts true.
 */
using Evergine.Common.Attributes;
using Evergine.Framework.Particles.Enums;
using Evergine.Mathematics;

namespace Evergine.Framework.Particles.Shape
{
    public class ShapeBoxDescription :
        ShapeDescription
    {
        public override EmitterShapes ShapeType => EmitterShapes.Box;

        public new Vector3 Size { get => base.Size; set => base.Size = value; }

        public bool FromCenter { get => this.FromNormal; set => this.FromNormal = value; }

        public ShapeBoxDescription()
        {
        }
    }
}
