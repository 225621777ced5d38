using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Evergine.Mathematics;
using System.Collections.Generic;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// The 3D physics simulation of a scene. A physics backend derives from it; the physics
    /// components create and query their native objects only through these members.
    /// </summary>
    public abstract class PhysicManager3D : UpdatableSceneManager
    {
        /// <summary>
        /// Gets or sets the gravity of the simulation.
        /// </summary>
        public abstract Vector3 Gravity { get; set; }

        /// <summary>
        /// Creates a physic body from its definition.
        /// </summary>
        public abstract T CreatePhysicBody<T, K>(K bodyDefinition)
            where T : IPhysicBody3D
            where K : PhysicBodyDef3D<T>;

        /// <summary>
        /// Adds a body to the simulation.
        /// </summary>
        public abstract void AddPhysicBody(IPhysicBody3D body);

        /// <summary>
        /// Removes a body from the simulation.
        /// </summary>
        public abstract void RemovePhysicBody(IPhysicBody3D body);

        /// <summary>
        /// Creates a primitive collider shape.
        /// </summary>
        public abstract T CreateColliderShape<T>()
            where T : IColliderShape3D;

        /// <summary>
        /// Creates a collider shape from a mesh.
        /// </summary>
        public abstract T CreateColliderShape<T>(Mesh mesh, bool isConvex)
            where T : IMeshColliderShape3D;

        /// <summary>
        /// Creates a joint from its definition.
        /// </summary>
        public abstract T CreateJoint<T, K>(K jointDef)
            where T : IJoint3D
            where K : JointDef3D<T>;

        /// <summary>
        /// Creates an action acting on a body, such as a character controller.
        /// </summary>
        public abstract T CreatePhysicAction<T>(IPhysicBody3D body, float stepHeight)
            where T : IPhysicAction3D;

        /// <summary>
        /// Removes an action from the simulation.
        /// </summary>
        public abstract void RemovePhysicAction(IPhysicAction3D action);

        /// <summary>
        /// Casts a ray and returns the closest hit.
        /// </summary>
        public abstract HitResult3D RayCast(ref Ray ray, float maxDistance, CollisionCategory3D collisionCategories = CollisionCategory3D.All);

        /// <summary>
        /// Casts a ray and collects every hit.
        /// </summary>
        public abstract void RayCastAll(ref Ray ray, float maxDistance, ICollection<HitResult3D> results, CollisionCategory3D collisionCategories = CollisionCategory3D.All);

        /// <summary>
        /// Sweeps a convex shape and returns the closest hit.
        /// </summary>
        public abstract HitResult3D ConvexSweepTest(IColliderShape3D colliderShape, ref Matrix4x4 from, ref Matrix4x4 to, CollisionCategory3D collisionCategories = CollisionCategory3D.All);

        /// <summary>
        /// Sweeps a convex shape and collects every hit.
        /// </summary>
        public abstract void ConvexSweepTestAll(IColliderShape3D colliderShape, ref Matrix4x4 from, ref Matrix4x4 to, ICollection<HitResult3D> results, CollisionCategory3D collisionCategories = CollisionCategory3D.All);

        /// <summary>
        /// Tests whether a point lies inside a collider shape.
        /// </summary>
        public abstract bool PointTest(IColliderShape3D colliderShape, ref Vector3 position);

        /// <summary>
        /// Tests whether a point lies inside a body.
        /// </summary>
        public abstract bool PointTest(IPhysicBody3D body, ref Vector3 position);

        /// <summary>
        /// Collects the contacts of a body with the rest of the simulation.
        /// </summary>
        /// <returns>The number of contacts.</returns>
        public abstract int ContactTest(IPhysicBody3D body, ICollection<ContactPoint3D> resultsOutput);

        /// <summary>
        /// Collects the contacts between two bodies, optionally limited to one collider of each.
        /// </summary>
        /// <returns>The number of contacts.</returns>
        public abstract int ContactPairTest(IPhysicBody3D bodyA, IPhysicBody3D bodyB, IColliderShape3D colliderA, IColliderShape3D colliderB, ICollection<ContactPoint3D> resultsOutput);
    }
}
