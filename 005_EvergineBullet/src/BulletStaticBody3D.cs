using BulletSharp;
using Evergine.Framework.Physics3D;
using Evergine.Mathematics;

namespace Evergine.Bullet
{
    /// <summary>
    /// Fixed body backed by a plain CollisionObject rather than a RigidBody, so it has no mass,
    /// velocity or forces.
    /// </summary>
    public sealed class BulletStaticBody3D :
        BulletPhysicBody3D,
        IStaticBody3D
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BulletStaticBody3D"/> class.
        /// </summary>
        /// <param name="simulation3D">The simulation3D.</param>
        /// <param name="bodyDef">The static body definition.</param>
        public BulletStaticBody3D(
                BulletPhysicManager3D simulation3D,
            StaticBodyDef3D bodyDef)
            : base(simulation3D, bodyDef)
        {
        }

        /// <summary>
        /// Instantiates the bullet body for this physic body given the body definition.
        /// </summary>
        /// <param name="bodyDef">The physic body definition.</param>
        protected override void InstantiateCollisionObject(PhysicBodyDef3D bodyDef)
        {
            // Position is converted to physics-world units; the centre-of-mass offset is applied
            // before the TRS matrix, so it is expressed in the body's frame.
            this.physicBody = new CollisionObject()
            {
                Friction = bodyDef.Friction,
                RollingFriction = bodyDef.RollingFriction,
                Restitution = bodyDef.Restitution,
                UserObject = this,
                CollisionShape = this.collider.InternalShape,
                WorldTransform = bodyDef.CenterOfMassOffset * Matrix4x4.CreateFromTRS(
                    bodyDef.Position * this.Simulation3D.PhysicWorldResolution,
                    bodyDef.Orientation,
                    Vector3.One),
            };
        }
    }
}
