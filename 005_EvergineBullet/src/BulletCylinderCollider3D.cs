/*
 * Wraps a native cylinder shape, storing radius and height in engine units and converting them
 * into native half-extents less the collision margin on each refresh.
 */
using System;
using BulletSharp;
using Evergine.Framework.Physics3D;
using Evergine.Mathematics;

namespace Evergine.Bullet
{
    public sealed class BulletCylinderCollider3D : BulletCollider3D<CylinderShape>, ICylinderColliderShape3D
    {
        private float radius;
        private float height;

        public float Radius
        {
            get => this.radius;
            set
            {
                this.radius = value;
                this.RefreshShapeDimension();
            }
        }

        public float Height
        {
            get => this.height;
            set
            {
                this.height = value;
                this.RefreshShapeDimension();
            }
        }

        public BulletCylinderCollider3D()
        {
            this.radius = 0.5f;
            this.height = 2f;

            // The constructor passes the raw default sizes; the real half-extents are set only
            // when a dimension refresh runs.
            this.Shape = new CylinderShape(this.radius, this.height, this.radius)
            {
                LocalScaling = Vector3.One,
                UserObject = this
            };
        }

        protected override void InternalRefreshShapeDimension()
        {
            // Full extents are the diameter on X and Z and height on Y; negative heights clamp to
            // 0.
            var dims = new Vector3(this.radius * 2.0f, Math.Max(0, this.height), this.radius * 2.0f);
            // Halved, scaled and reduced by the margin: radius 0.5, height 2, scale 1, resolution
            // 1 and margin 0.04 give (0.46, 0.96, 0.46).
            this.Shape.ImplicitShapeDimensions = (dims * this.Shape.LocalScaling * 0.5f * this.Simulation3D.PhysicWorldResolution) - (Vector3.One * this.Shape.Margin);
        }
    }
}
