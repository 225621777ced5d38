/*
 * Wraps a native cone shape, storing radius and height in engine units and writing them to the
 * native shape scaled by the world resolution.
 */
using BulletSharp;
using Evergine.Framework.Physics3D;
using Evergine.Mathematics;

namespace Evergine.Bullet
{
    public sealed class BulletConeCollider3D : BulletCollider3D<ConeShape>, IConeColliderShape3D
    {
        private float radius;
        private float height;

        public float Radius
        {
            get => this.radius;
            set
            {
                this.radius = value;
                // Written straight to the native shape; unlike other colliders here, this setter
                // skips RefreshShapeDimension, so no mass update follows.
                this.Shape.Radius = this.radius * this.Simulation3D.PhysicWorldResolution;
            }
        }

        public float Height
        {
            get => this.height;
            set
            {
                this.height = value;
                this.Shape.Height = this.height * this.Simulation3D.PhysicWorldResolution;
            }
        }

        public BulletConeCollider3D()
        {
            this.radius = 0.5f;
            this.height = 2f;

            // Built with the default engine-unit sizes; the resolution factor applies only once a
            // setter or dimension refresh runs.
            this.Shape = new ConeShape(this.radius, this.height);
            this.Shape.LocalScaling = Vector3.One;
            this.Shape.UserObject = this;
        }

        protected override void InternalRefreshShapeDimension()
        {
            // Example: radius 0.5 with a resolution of 10 gives a native radius of 5.
            this.Shape.Radius = this.radius * this.Simulation3D.PhysicWorldResolution;
            this.Shape.Height = this.height * this.Simulation3D.PhysicWorldResolution;
        }
    }
}
