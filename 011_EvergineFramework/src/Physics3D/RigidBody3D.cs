using System;
using Evergine.Common.Attributes;
using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// A class to represent a 3D rigid body.
    /// </summary>
    public sealed class RigidBody3D : PhysicBody3D<IRigidBody3D, RigidBodyDef3D>
    {
        /// <summary>
        /// The first dynamic Update unhooks Transform3D changes, so the simulated body drives the
        /// transform from then on.
        /// </summary>
        private bool firstUpdate;

        /// <summary>
        /// Gets or sets the linear velocity of the body's origin in world co-ordinates.
        /// </summary>
        [RenderProperty(Tooltip = "The linear velocity of the body's origin in world co-ordinates.")]
        public Vector3 LinearVelocity
        {
            get
            {
                if (this.physicBody != null)
                {
                    return this.physicBody.LinearVelocity;
                }
                else
                {
                    return this.bodyDefinition.LinearVelocity;
                }
            }

            set
            {
                this.bodyDefinition.LinearVelocity = value;
                if (this.physicBody != null)
                {
                    this.physicBody.LinearVelocity = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the angular velocity of the body.
        /// </summary>
        [RenderProperty(Tooltip = "The angular velocity of the body.")]
        public Vector3 AngularVelocity
        {
            get
            {
                if (this.physicBody != null)
                {
                    return this.physicBody.AngularVelocity;
                }
                else
                {
                    return this.bodyDefinition.AngularVelocity;
                }
            }

            set
            {
                this.bodyDefinition.AngularVelocity = value;
                if (this.physicBody != null)
                {
                    this.physicBody.AngularVelocity = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the linear factor of the body.
        /// </summary>
        [RenderProperty(Tooltip = "Should this body be prevented from rotating? Useful for characters.")]
        public Vector3 LinearFactor
        {
            get
            {
                if (this.physicBody != null)
                {
                    return this.physicBody.LinearFactor;
                }
                else
                {
                    return this.bodyDefinition.LinearFactor;
                }
            }

            set
            {
                this.bodyDefinition.LinearFactor = value;
                if (this.physicBody != null)
                {
                    this.physicBody.LinearFactor = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the angular factor of the body.
        /// </summary>
        [RenderProperty(Tooltip = "Should this body be prevented from rotating? Useful for characters.")]
        public Vector3 AngularFactor
        {
            get
            {
                if (this.physicBody != null)
                {
                    return this.physicBody.AngularFactor;
                }
                else
                {
                    return this.bodyDefinition.AngularFactor;
                }
            }

            set
            {
                this.bodyDefinition.AngularFactor = value;
                if (this.physicBody != null)
                {
                    this.physicBody.AngularFactor = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Body type: static, kinematic, or dynamic. Note: if a dynamic body
        /// would have zero mass, the mass is set to one.
        /// </summary>
        [RenderProperty(Tooltip = "The body type: static, kinematic, or dynamic. Note: if a dynamic body would have zero mass, the mass is set to one.")]
        public RigidBodyType3D PhysicBodyType
        {
            get { return this.bodyDefinition.Type; }
            // Only the definition is written. A body already created keeps its type until it is
            // recreated.
            set { this.bodyDefinition.Type = value; }
        }

        /// <summary>
        /// Gets or sets mass of the body.
        /// </summary>
        public float Mass
        {
            get
            {
                if (this.physicBody != null)
                {
                    return this.physicBody.Mass;
                }
                else
                {
                    return this.bodyDefinition.Mass;
                }
            }

            set
            {
                this.bodyDefinition.Mass = value;
                if (this.physicBody != null)
                {
                    this.physicBody.Mass = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this behaviour has an custom gravity behaviour or common
        /// gravity defined for scene.
        /// </summary>
        [RenderProperty(Tag = 1, Tooltip = "Scale the gravity applied to this body.")]
        public bool OverrideGravity
        {
            get => this.bodyDefinition.OverrideGravity;
            set
            {
                // Nothing happens when the value is unchanged. When attached, the body's gravity
                // switches between the custom gravity and the scene gravity.
                if (value != this.bodyDefinition.OverrideGravity)
                {
                    this.bodyDefinition.OverrideGravity = value;
                    if (this.IsAttached)
                    {
                        if (value)
                        {
                            this.physicBody.Gravity = this.bodyDefinition.Gravity;
                        }
                        else
                        {
                            this.physicBody.Gravity = this.Managers.PhysicManager3D.Gravity;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the gravity scale of this body.
        /// </summary>
        [RenderProperty(AttachToTag = 1, AttachToValue = true, Tooltip = "Scale the gravity applied to this body.")]
        public Vector3 Gravity
        {
            get
            {
                // With the override on, this is the custom value even before a body exists.
                // Otherwise it is the body's value, then the scene value, then zero when there is
                // no owner.
                if (this.OverrideGravity)
                {
                    return this.bodyDefinition.Gravity;
                }
                else if (this.physicBody != null)
                {
                    return this.physicBody.Gravity;
                }
                else if (this.Owner != null)
                {
                    return this.Managers.PhysicManager3D.Gravity;
                }

                return Vector3.Zero;
            }

            set
            {
                // The value is always kept, but it takes effect only while OverrideGravity is
                // true. Otherwise the body keeps the scene gravity.
                this.bodyDefinition.Gravity = value;
                if (this.physicBody != null)
                {
                    if (this.OverrideGravity)
                    {
                        this.physicBody.Gravity = value;
                    }
                    else
                    {
                        this.physicBody.Gravity = this.Managers.PhysicManager3D.Gravity;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the local inertia.
        /// </summary>
        public Vector3 LocalInertia
        {
            get
            {
                if (this.physicBody != null)
                {
                    return this.physicBody.LocalInertia;
                }

                return Vector3.Zero;
            }
        }

        /// <summary>
        /// Gets or sets the linear damping (linear drag) coefficient of the physics body.
        /// Linear damping is use to reduce the linear velocity.
        /// The damping parameter can be larger than 1.0f but the damping effect becomes
        /// sensitive to the time step when the damping parameter is large.
        /// </summary>
        [RenderProperty(Tooltip = "Linear damping is use to reduce the linear velocity. The damping parameter can be larger than 1.0f but the damping effect becomes sensitive to the time step when the damping parameter is large.")]
        public float LinearDamping
        {
            get
            {
                if (this.physicBody != null)
                {
                    return this.physicBody.LinearDamping;
                }
                else
                {
                    return this.bodyDefinition.LinearDamping;
                }
            }

            set
            {
                this.bodyDefinition.LinearDamping = value;
                if (this.physicBody != null)
                {
                    // The body sets both dampings together, so the other value is read back from
                    // the live body.
                    this.physicBody.SetDamping(value, this.AngularDamping);
                }
            }
        }

        /// <summary>
        /// Gets or sets the angular damping (angular drag) coefficient of the physics body.
        /// Angular damping is use to reduce the angular velocity.
        /// The damping parameter can be larger than 1.0f but the damping effect becomes
        /// sensitive to the time step when the damping parameter is large.
        /// </summary>
        [RenderProperty(Tooltip = "Angular damping is use to reduce the angular velocity. The damping parameter can be larger than 1.0f but the damping effect becomes sensitive to the time step when the damping parameter is large.")]
        public float AngularDamping
        {
            get
            {
                if (this.physicBody != null)
                {
                    return this.physicBody.AngularDamping;
                }
                else
                {
                    return this.bodyDefinition.AngularDamping;
                }
            }

            set
            {
                this.bodyDefinition.AngularDamping = value;
                if (this.physicBody != null)
                {
                    this.physicBody.SetDamping(this.LinearDamping, value);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RigidBody3D"/> class.
        /// </summary>
        public RigidBody3D()
            : base()
        {
            this.bodyDefinition.Type = RigidBodyType3D.Dynamic;
            this.firstUpdate = true;
        }

        /// <summary>
        /// Wakes the up.
        /// </summary>
        /// <remarks>
        /// A sleeping body is one that is not moving and is not
        /// responding to collisions. It only wakes up when moved
        /// or a collision happens.
        /// </remarks>
        public void WakeUp()
        {
            this.physicBody?.WakeUp();
        }

        /// <summary>
        /// Applies the force.
        /// </summary>
        /// <param name="force">The force.</param>
        public void ApplyForce(Vector3 force)
        {
            this.physicBody?.ApplyCentralForce(force);
        }

        /// <summary>
        /// Applies the torque.
        /// </summary>
        /// <param name="torque">The torque.</param>
        public void ApplyTorque(Vector3 torque)
        {
            this.physicBody?.ApplyTorque(torque);
        }

        /// <summary>
        /// Applies the force at position.
        /// </summary>
        /// <param name="force">The force.</param>
        /// <param name="position">The position.</param>
        public void ApplyForceAtPosition(Vector3 force, Vector3 position)
        {
            if (this.physicBody != null)
            {
                // The world position is turned into an offset from the entity origin, as the body
                // API expects.
                Vector3 relativePos = position - this.Transform3D.Position;
                this.physicBody.ApplyForce(force, relativePos);
            }
        }

        /// <summary>
        /// Applies the impulse.
        /// </summary>
        /// <param name="impulse">The impulse.</param>
        public void ApplyImpulse(Vector3 impulse)
        {
            this.physicBody?.ApplyCentralImpulse(impulse);
        }

        /// <summary>
        /// Applies the torque impulse.
        /// </summary>
        /// <param name="torque">The torque.</param>
        public void ApplyTorqueImpulse(Vector3 torque)
        {
            this.physicBody?.ApplyTorqueImpulse(torque);
        }

        /// <summary>
        /// Applies the impulse at position.
        /// </summary>
        /// <param name="impulse">The impulse.</param>
        /// <param name="position">The position.</param>
        public void ApplyImpulseAtPosition(Vector3 impulse, Vector3 position)
        {
            if (this.physicBody != null)
            {
                Vector3 relativePos = position - this.Transform3D.Position;
                this.physicBody.ApplyImpulse(impulse, relativePos);
            }
        }

        /// <summary>
        /// Clears the forces.
        /// </summary>
        public void ClearForces()
        {
            this.physicBody?.ClearForces();
        }

        /// <inheritdoc/>
        protected override void Update(TimeSpan gameTime)
        {
            base.Update(gameTime);

            // Only dynamic bodies copy their simulated pose back into the transform. Static and
            // kinematic bodies keep following Transform3D edits.
            if (this.PhysicBodyType == RigidBodyType3D.Dynamic)
            {
                if (this.firstUpdate)
                {
                    this.Transform3D.TransformChanged -= this.OnTransformChanged;
                    this.firstUpdate = false;
                }

                var transform = this.InternalBody.Transform;
                this.Transform3D.Position = transform.Translation;
                this.Transform3D.Orientation = transform.Orientation;
            }
        }
    }
}
