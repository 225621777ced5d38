/*
 * Keeps a native Bullet box in step with a size in scene units; setting Size and changing the
 * margin both call the base RefreshShapeDimension.
 */
using BulletSharp;
using Evergine.Framework.Physics3D;
using Evergine.Mathematics;

namespace Evergine.Bullet
{
    /// <summary>
    /// Box set through the native half extents: size times scaling times world resolution, halved,
    /// less the margin.
    /// </summary>
    public sealed class BulletBoxCollider3D : BulletCollider3D<BoxShape>, IBoxColliderShape3D
    {
        private Vector3 size;

        public Vector3 Size
        {
            get => this.size;
            set
            {
                this.size = value;
                this.RefreshShapeDimension();
            }
        }

        public BulletBoxCollider3D()
        {
            this.size = Vector3.One;
            // The first shape uses half the unit size; UserObject links it back to this collider.
            this.Shape = new BoxShape(this.size * 0.5f)
            {
                UserObject = this,
            };
        }

        protected override void InternalRefreshShapeDimension()
        {
            // Example: size (2, 1, 1), scaling 1, resolution 1 and margin 0.04 give half extents
            // (0.96, 0.46, 0.46).
            this.Shape.ImplicitShapeDimensions = (this.size * this.Shape.LocalScaling * 0.5f * this.Simulation3D.PhysicWorldResolution) - (Vector3.One * this.Shape.Margin);
        }

        protected override void RefreshMargin()
        {
            base.RefreshMargin();
            this.RefreshShapeDimension();
        }
    }
}
