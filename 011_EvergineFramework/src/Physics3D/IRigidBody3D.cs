using Evergine.Common.Graphics;
using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Interface that represent a RigidBody3D
    /// </summary>
    public interface IRigidBody3D : IPhysicBody3D
    {
        /// <summary>
        /// Gets or sets a <see cref="ActivationState"/> value.
        /// </summary>
        ActivationState ActivationState { get; set; }

        /// <summary>
        /// Gets or sets the mass of the object.
        /// </summary>
        float Mass { get; set; }

        /// <summary>
        /// Gets or sets the gravity of this object.
        /// </summary>
        Vector3 Gravity { get; set; }

        /// <summary>
        /// Gets the linear damping term for this RigidBody. 
        /// </summary>
        float LinearDamping { get; }

        /// <summary>
        /// Gets the angular damping term for this RigidBody.
        /// </summary>
        float AngularDamping { get; }

        /// <summary>
        /// Gets the linear sleeping threshold for this RigidBody.
        /// </summary>
        float LinearSleepingThreshold { get; }

        /// <summary>
        /// Gets the angular sleeping threshold for this RigidBody.
        /// </summary>
        float AngularSleepingThreshold { get; }

        /// <summary>
        /// Gets or sets the linear velocity.
        /// </summary>
        Vector3 LinearVelocity { get; set; }

        /// <summary>
        /// Gets or sets the angular velocity.
        /// </summary>
        Vector3 AngularVelocity { get; set; }

        /// <summary>
        /// Return the inverse mass of the body
        /// </summary>
        float InvMass { get; }

        /// <summary>
        /// Gets the inverse inertia tensor in world space.
        /// </summary>
        Matrix4x4 InvInertiaTensorWorld { get; }

        /// <summary>
        /// Gets or sets the center of mass transfrom.
        /// </summary>
        Matrix4x4 CenterOfMassTransform { get; set; }

        /// <summary>
        /// Gets the center of mass position.
        /// </summary>
        Vector3 CenterOfMassPosition { get; }

        /// <summary>
        /// Gets the total force that is applied to the object's center of mass.
        /// </summary>
        Vector3 TotalForce { get; }

        /// <summary>
        /// Gets the total torque that is applied to the object's center of mass.
        /// </summary>
        Vector3 TotalTorque { get; }

        /// <summary>
        /// Gets or sets the inverse inertia tensor diagonal (in local space).
        /// </summary>
        Vector3 InvInertiaDiagLocal { get; set; }

        /// <summary>
        /// Gets the orientation of the object.
        /// </summary>
        Quaternion Orientation { get; }

        /// <summary>
        /// Get the bounding box of this object
        /// </summary>
        BoundingBox Aabb { get; }

        /// <summary>
        /// Gets or sets the linear factor. Gets or sets a value to scale linear movement along each axis. 0.0f will not allow movement along the axis.
        /// </summary>
        Vector3 LinearFactor { get; set; }

        /// <summary>
        /// Gets or sets the angular factor. Gets or sets a value to scale angular movement along each axis. 0.0f will not allow rotation along the axis.
        /// </summary>
        Vector3 AngularFactor { get; set; }

        /// <summary>
        /// The local inertia
        /// </summary>
        Vector3 LocalInertia { get; }

        /// <summary>
        /// Gets a value indicating whether is part of a world.
        /// </summary>
        bool IsInWorld { get; }

        /// <summary>
        /// Wakes up this rigidbody.
        /// </summary>
        void WakeUp();

        /// <summary>
        /// Resets the mass properties.
        /// </summary>
        /// <param name="mass">Mass value.</param>
        /// <param name="inertia">Inertia value.</param>
        void ResetMassProperty(float mass, Vector3 inertia);

        /// <summary>
        /// Applies the gravity.
        /// </summary>
        void ApplyGravity();

        /// <summary>
        /// Applies damping.
        /// </summary>
        void ApplyDamping(float step);

        /// <summary>
        /// Integrates this rigidbody velocities.
        /// </summary>
        /// <param name="step">Step.</param>
        void IntegrateVelocities(float step);

        /// <summary>
        /// Applies a central force.
        /// </summary>
        /// <param name="force">Force value.</param>
        void ApplyCentralForce(Vector3 force);

        /// <summary>
        /// Applies a torque.
        /// </summary>
        /// <param name="torque">Torque value.</param>
        void ApplyTorque(Vector3 torque);

        /// <summary>
        /// Applies a force.
        /// </summary>
        /// <param name="force">Force value.</param>
        /// <param name="relativePosition">position.</param>
        void ApplyForce(Vector3 force, Vector3 relativePosition);

        /// <summary>
        /// Applies a central impulse.
        /// </summary>
        /// <param name="impulse">impulse value.</param>
        void ApplyCentralImpulse(Vector3 impulse);

        /// <summary>
        /// Applies a torque impulse.
        /// </summary>
        /// <param name="torque">impulse value.</param>
        void ApplyTorqueImpulse(Vector3 torque);

        /// <summary>
        /// Applies a impulse.
        /// </summary>
        /// <param name="impulse">impulse value.</param>
        /// <param name="relativePosition">position.</param>
        void ApplyImpulse(Vector3 impulse, Vector3 relativePosition);

        /// <summary>
        /// Clears the forces.
        /// </summary>
        void ClearForces();

        /// <summary>
        /// Updates the inertia tensor.
        /// </summary>
        void UpdateInertiaTensor();

        /// <summary>
        /// Gets the velocity in local point.
        /// </summary>
        /// <param name="relativePosition">Relative position.</param>
        /// <returns>Linear velocity in local point</returns>
        Vector3 GetVelocityInLocalPoint(Vector3 relativePosition);

        /// <summary>
        /// Computes the impulse denominator.
        /// </summary>
        /// <param name="pos">Position value.</param>
        /// <param name="normal">Normal.</param>
        /// <returns>The impulse denominator.</returns>
        float ComputeImpulseDenominator(Vector3 pos, Vector3 normal);

        /// <summary>
        /// Computes the angular impulse denominator.
        /// </summary>
        /// <param name="axis">Axis vector.</param>
        /// <returns><![CDATA[The angular impulse denominator.]]></returns>
        float ComputeAngularImpulseDenominator(Vector3 axis);

        /// <summary>
        /// Updates the deactivation.
        /// </summary>
        /// <param name="step">Step value.</param>
        void UpdateDeactivation(float step);

        /// <summary>
        /// Whether to deactivate once we are able to
        /// </summary>
        /// <returns>Returns whether the object wants sleeping</returns>
        bool WantsSleeping();

        /// <summary>
        /// Compute the gyroscopic force implicit world approximation.
        /// </summary>
        /// <param name="step">The time step.</param>
        /// <returns>An aproximation to the gyroscopic force in world space.</returns>
        Vector3 ComputeGyroscopicImpulseImplicit_World(float step);

        /// <summary>
        /// Compute the gyroscopic force implicit body approximation.
        /// </summary>
        /// <param name="step">The time step.</param>
        /// <returns>An aproximation to the gyroscopic force in body space.</returns>
        Vector3 ComputeGyroscopicImpulseImplicit_Body(float step);

        /// <summary>
        /// Compute the gyroscopic acceleration explicit order 2.
        /// </summary>
        /// <param name="step">The time step.</param>
        /// <returns>An aproximation to the gyroscopic force.</returns>
        Vector3 ComputeGyroscopicForceExplicit(float step);

        /// <summary>
        /// Sets the damping.
        /// </summary>
        /// <param name="linearDamping">Linear damping value.</param>
        /// <param name="angularDamping">Angular damping value.</param>
        void SetDamping(float linearDamping, float angularDamping);

        /// <summary>
        /// Sets the sleeping thresholds.
        /// </summary>
        /// <param name="linear">Linear value.</param>
        /// <param name="angular">Angular value.</param>
        void SetSleepingThresholds(float linear, float angular);

        /// <summary>
        /// Gets a value indicating whether this instance is kinematic object.
        /// </summary>
        bool IsKinematicObject { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is static or kinematic object.
        /// </summary>
        bool IsStaticOrKinematicObject { get; }
    }
}
