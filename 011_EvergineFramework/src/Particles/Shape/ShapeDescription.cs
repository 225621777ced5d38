/*
 * Abstract base for emitter shape settings. It holds the direction randomness, the velocity offset
 * and the internal Size, FromSurface and FromNormal values that each shape subclass renames. It
 * also has a factory that builds a fresh description from an EmitterShapes value.
 */
using Evergine.Common.Attributes;
using Evergine.Framework.Particles.Enums;
using Evergine.Mathematics;

namespace Evergine.Framework.Particles.Shape
{
    public abstract class ShapeDescription
    {
        public float RandomizeDirection;

        public Vector3 VelocityOffset;

        public abstract EmitterShapes ShapeType { get; }

        /// <summary>
        /// Defaults to one on every axis. The emitters read Size.X as a radius or length, and the
        /// box reads all three axes.
        /// </summary>
        internal Vector3 Size = Vector3.One;

        internal bool FromSurface;

        /// <summary>
        /// Starts true, so FromCenter is on for every new shape.
        /// </summary>
        internal bool FromNormal = true;

        public bool GetFromSurface()
        {
            return this.FromSurface;
        }

        public bool GetFromNormal()
        {
            return this.FromNormal;
        }

        /// <summary>
        /// Values not listed fall back to a point description.
        /// </summary>
        public static ShapeDescription CreateFromType(EmitterShapes shapeType)
        {
            switch (shapeType)
            {
                case EmitterShapes.Point: return new ShapePointDescription();
                case EmitterShapes.Sphere: return new ShapeSphereDescription();
                case EmitterShapes.Box: return new ShapeBoxDescription();
                case EmitterShapes.Circle: return new ShapeCircleDescription();
                case EmitterShapes.Entity: return new ShapeEntityDescription();
                case EmitterShapes.Edge: return new ShapeEdgeDescription();
                default: return new ShapePointDescription();
            }
        }
    }
}
