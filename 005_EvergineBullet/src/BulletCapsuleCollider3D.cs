using BulletSharp;
using Evergine.Framework.Physics3D;
using Evergine.Mathematics;

namespace Evergine.Bullet
{
    /// <summary>
    /// Capsule along Y; the native shape is rebuilt from radius and height, both multiplied by the
    /// world resolution, keeping its scaling.
    /// </summary>
    public sealed class BulletCapsuleCollider3D : BulletCollider3D<CapsuleShape>, ICapsuleColliderShape3D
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

        public BulletCapsuleCollider3D()
        {
            this.radius = 0.5f;
            this.height = 1f;
            this.Shape = new CapsuleShape(this.radius, this.height)
            {
                UserObject = this,
            };
        }

        protected override void InternalRefreshShapeDimension()
        {
            // The cylindrical part is the height without the two caps.
            float resolution = this.Simulation3D.PhysicWorldResolution;
            this.Shape.ImplicitShapeDimensions = new Vector3(this.radius * resolution, 0.5f * System.Math.Max(0, this.height - (2 * this.radius)) * resolution, this.radius * resolution);
        }
    }
}
