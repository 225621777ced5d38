using Evergine.Mathematics;
using System;
using System.Collections.Generic;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Physic body 3D.
    /// </summary>
    public interface IPhysicBody3D : IDisposable
    {
        /// <summary>
        /// Gets or sets the physic body 3D component.
        /// </summary>
        PhysicBody3D BodyComponent { get; set; }

        /// <summary>
        /// Gets the internal body.
        /// </summary>
        object InternalBody { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this is a sensor.
        /// </summary>
        bool IsSensor { get; set; }

        /// <summary>
        /// Gets or sets the friction.
        /// </summary>
        float Friction { get; set; }

        /// <summary>
        /// Gets or sets the resstitution.
        /// </summary>
        float Restitution { get; set; }

        /// <summary>
        /// Gets or sets the flags.
        /// </summary>
        StaticBody3DFlags Flags { get; set; }

        /// <summary>
        /// Gets or sets the collision categories that this PhysicBody3D is in.
        /// </summary>
        CollisionCategory3D CollisionCategories { get; set; }

        /// <summary>
        /// Gets or sets the collision categories that will CollideWith.
        /// </summary>
        CollisionCategory3D MaskBits { get; set; }

        /// <summary>
        /// Gets all collider shapes.
        /// </summary>
        IEnumerable<IColliderShape3D> ColliderShapes { get; }

        /// <summary>
        /// Gets the transform of the static body.
        /// </summary>
        Matrix4x4 Transform { get; }

        /// <summary>
        /// Adds a collider shape.
        /// </summary>
        /// <param name="shape">The shape.</param>
        void AddColliderShape(IColliderShape3D shape);

        /// <summary>
        /// Removes a collider shape from the static body.
        /// </summary>
        /// <param name="shape">The shape.</param>
        void RemoveColliderShape(IColliderShape3D shape);

        /// <summary>
        /// Get collider shape by index.
        /// </summary>
        /// <param name="index">The index of the collider.</param>
        IColliderShape3D GetColliderShapeByIndex(int index);

        /// <summary>
        /// Sets the transform and orientation of the Physic body.
        /// </summary>
        /// <param name="position">The new position.</param>
        /// <param name="orientation">The new orientation.</param>
        /// <param name="scale">The new scale.</param>
        void SetTransform(Vector3 position, Quaternion orientation, Vector3 scale);

        /// <summary>
        /// Gets or sets anisotropic friction.
        /// Anisotropic rolling friction for a rigid body.
        /// </summary>
        Vector3 AnisotropicFriction { get; set; }

        /// <summary>
        /// Gets or sets threshold of ccd motion.
        /// </summary>
        float CcdMotionThreshold { get; set; }

        /// <summary>
        /// Gets or sets ccd swept sphere radius.
        /// Size of the sphere that is tested for intersections.
        /// </summary>
        float CcdSweptSphereRadius { get; set; }

        /// <summary>
        /// Gets or sets comapnion id.
        /// ID of a companion object, id will be determined and managed internally.
        /// Used to create a circular dependencies when a rigidbody maintains a reference to various other objects in a game or software framework for example.
        /// </summary>
        int CompanionId { get; set; }

        /// <summary>
        /// Gets damping.
        /// </summary>
        float ContactDamping { get; }

        /// <summary>
        /// Gets or sets contact processing threshold.
        /// Modified by internal solver.
        /// </summary>
        float ContactProcessingThreshold { get; set; }

        /// <summary>
        /// Gets stiffness.
        /// </summary>
        float ContactStiffness { get; }

        /// <summary>
        /// Gets or sets deactivation time.
        /// </summary>
        float DeactivationTime { get; set; }

        /// <summary>
        /// Gets a value indicating whether has contact response.
        /// Relates to <see cref="IsSensor"/> property.
        /// </summary>
        bool HasContactResponse { get; }

        /// <summary>
        /// Gets or sets hit fraction.
        /// Internal raycast triangle collision detection.
        /// </summary>
        float HitFraction { get; set; }

        /// <summary>
        /// Gets or sets interpolation angular velocity.
        /// </summary>
        Vector3 InterpolationAngularVelocity { get; set; }

        /// <summary>
        /// Gets or sets interpolation linear velocity.
        /// </summary>
        Vector3 InterpolationLinearVelocity { get; set; }

        /// <summary>
        /// Gets or sets interpolation world transform.
        /// </summary>
        Matrix4x4 InterpolationWorldTransform { get; set; }

        /// <summary>
        /// Gets a value indicating whether is active.
        /// Relates to <see cref="Flags"/> property.
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// Gets or sets islandTag.
        /// If any object in this island is non-static, island is active.
        /// </summary>
        int IslandTag { get; set; }

        /// <summary>
        /// Gets a value indicating whether is static object.
        /// </summary>
        bool IsStaticObject { get; }

        /// <summary>
        /// Gets or sets rolling friction.
        /// Torsional friction orthogonal to contact normal.
        /// </summary>
        float RollingFriction { get; set; }

        /// <summary>
        /// Gets or sets spinning friction.
        /// Torsional friction around contact normal.
        /// </summary>
        float SpinningFriction { get; set; }
    }
}
