/*
 * Adds a typed native Bullet shape to the collider base and routes scaling, the internal shape and
 * disposal through it. Also tests whether a world point lies inside a polyhedral convex shape by
 * moving the point into the collider's local space.
 */
using BulletSharp;
using Evergine.Framework.Physics3D;
using Evergine.Mathematics;

namespace Evergine.Bullet
{
    public abstract class BulletCollider3D<T> : BulletCollider3D
        where T : CollisionShape
    {
        /// <summary>
        /// Must be assigned by the subclass constructor; members here read it without a null check.
        /// </summary>
        internal T Shape;

        public override Vector3 LocalScaling
        {
            get => this.Shape.LocalScaling;
            set
            {
                // Zero components become a tiny positive value so the native shape never gets a
                // zero scale, e.g. (2, 0, 1) becomes (2, 1.1920929e-07, 1).
                value.X = value.X == 0 ? 1.1920929e-07f : value.X;
                value.Y = value.Y == 0 ? 1.1920929e-07f : value.Y;
                value.Z = value.Z == 0 ? 1.1920929e-07f : value.Z;

                this.Shape.LocalScaling = value;
                // Raised after the native scale is set so a compound parent re-adds the child with
                // its new scale.
                this.FireOnLocalScalingChanged();
            }
        }
        internal override CollisionShape InternalShape => this.Shape;
        public override object InternalCollider => this.Shape;

        /// <summary>
        /// Calls the base Dispose first, so this collider is removed from its body before the
        /// native shape is disposed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.Body = null;
            if (this.Shape != null)
            {
                this.Shape.Dispose();
                this.Shape = null;
            }
        }

        internal override bool PointTest(ref Vector3 point)
        {
            // Zero tolerance means only points inside the exact polyhedron count.
            return this.TestPointByInsideMethod(ref point, 0);
        }

        protected bool TestPointByInsideMethod(ref Vector3 point, float tolerance)
        {
            var isPointInside = false;

            if (this.Body != null)
            {
                // Only polyhedral convex shapes support the inside test; any other shape type
                // yields false.
                if (this.InternalShape is PolyhedralConvexShape polyhedralConvexShape)
                {
                    // The collider offset is combined with the body transform to get the
                    // collider's world matrix; its inverse maps the world point into shape-local
                    // space.
                    var offset = this.OffsetTransform * this.Body.Transform;
                    offset = Matrix4x4.Invert(offset);
                    var pointInCollider = Vector3.Transform(point, offset);

                    isPointInside = polyhedralConvexShape.IsInsideRef(ref pointInCollider, tolerance);
                }
            }

            return isPointInside;
        }

        /// <summary>
        /// Unlike the method above, this does not check Body for null, so it needs an attached body
        /// whenever the shape is polyhedral.
        /// </summary>
        protected bool TestPointByRayCast(ref Vector3 point, float tolerance)
        {
            var isPointInside = false;

            if (this.InternalShape is PolyhedralConvexShape polyhedralConvexShape)
            {
                var offset = this.OffsetTransform * this.Body.Transform;
                offset = Matrix4x4.Invert(offset);
                var pointInCollider = Vector3.Transform(point, offset);

                isPointInside = polyhedralConvexShape.IsInsideRef(ref pointInCollider, tolerance);
            }

            return isPointInside;
        }
    }
}
