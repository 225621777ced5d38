using Evergine.Framework.Physics3D;
using Evergine.Mathematics;

namespace Evergine.Bullet
{
    /// <summary>
    /// Describes a PairCachingGhostObject in physicEngine.
    /// </summary>
    /// <seealso cref="BulletPhysicBody3D" />
    public sealed class BulletGhostBody3D : BulletPhysicBody3D, IGhostBody3D
    {
        /// <summary>
        /// Typed reference to the same object as physicBody. The character controller needs the
        /// pair-caching ghost type.
        /// </summary>
        internal BulletSharp.PairCachingGhostObject Body;

        /// <summary>
        /// Initializes a new instance of the <see cref="BulletGhostBody3D" /> class.
        /// </summary>
        /// <param name="bodyDef">The description.</param>
        public BulletGhostBody3D(BulletPhysicManager3D simulation3D, GhostBodyDef3D bodyDef)
            : base(simulation3D, bodyDef)
        {
        }

        /// <summary>
        /// Instances the collision object.
        /// </summary>
        /// <param name="bodyDef">The description.</param>
        protected override void InstantiateCollisionObject(
            PhysicBodyDef3D bodyDef)
        {
            // UserObject lets Bullet results map back to this wrapper. Position is scaled into
            // physics units before the center-of-mass offset is applied. For example, position (1,
            // 2, 0) with resolution 2 gives (2, 4, 0).
            this.Body =
                new BulletSharp.PairCachingGhostObject()
                {
                    Friction = bodyDef.Friction,
                    RollingFriction = bodyDef.RollingFriction,
                    Restitution = bodyDef.Restitution,
                    UserObject = this,
                    CollisionShape = this.collider.InternalShape,
                    WorldTransform = bodyDef.CenterOfMassOffset * Matrix4x4.CreateFromTRS(bodyDef.Position * this.Simulation3D.PhysicWorldResolution, bodyDef.Orientation, Vector3.One),
                };

            // The base class works through physicBody, so it must point at the same object.
            this.physicBody = this.Body;
        }
    }
}
