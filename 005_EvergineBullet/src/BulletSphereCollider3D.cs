/*
 * Wraps a native sphere shape, storing the radius in engine units and applying it scaled by the
 * world resolution, and recomputing it after margin changes.
 */
using BulletSharp;
using Evergine.Framework.Physics3D;


namespace Evergine.Bullet
{
    public sealed class BulletSphereCollider3D : BulletCollider3D<SphereShape>, ISphereColliderShape3D
    {
        private float radius;

        public float Radius
        {
            get => radius;
            set
            {
                radius = value;
                RefreshShapeDimension();
            }
        }

        public BulletSphereCollider3D()
        {
            radius = 0.5f;
            // Built with the raw default radius; the resolution factor applies once a dimension
            // refresh runs.
            this.Shape = new SphereShape(radius)
            {
                UserObject = this
            };
        }

        protected override void InternalRefreshShapeDimension()
        {
            // Example: radius 0.5 with a resolution of 2 gives a native radius of 1.
            this.Shape.SetUnscaledRadius(radius * Simulation3D.PhysicWorldResolution);
        }

        protected override void RefreshMargin()
        {
            base.RefreshMargin();
            // Recomputing after a margin change reapplies the radius and updates a rigid owner's
            // mass properties.
            this.RefreshShapeDimension();
        }
    }
}
