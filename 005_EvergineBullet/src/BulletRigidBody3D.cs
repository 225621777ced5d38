/*
 * A BulletSharp RigidBody is wrapped as an Evergine IRigidBody3D. The Bullet body is created in
 * InstantiateCollisionObject from a RigidBodyDef3D; before that, the Bullet-backed getters return
 * fixed defaults and the body commands do nothing. Mass and Type are cached in fields. Any change
 * to them, to the collider shapes or to a non-kinematic transform goes through RefreshMassProps,
 * which gives Bullet zero mass unless the type is Dynamic. Forces and impulses are multiplied by
 * the manager's PhysicWorldResolution on the way in, and velocity and impulse results are divided
 * by it on the way out.
 */
using BulletSharp;
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Managers;
using Evergine.Framework.Physics3D;
using Evergine.Mathematics;
using ActivationState = Evergine.Framework.Physics3D.ActivationState;
using Color = Evergine.Common.Graphics.Color;
using Matrix4x4 = Evergine.Mathematics.Matrix4x4;
using Vector3 = Evergine.Mathematics.Vector3;

namespace Evergine.Bullet
{
    public sealed class BulletRigidBody3D :
        BulletPhysicBody3D,
        IRigidBody3D
    {
        /// <summary>
        /// Configured mass, kept apart from Bullet's mass because Bullet is given 0 for non-Dynamic
        /// types; this keeps the value so that switching back to Dynamic restores it.
        /// </summary>
        private float mass;
        private RigidBodyType3D type;

        /// <summary>
        /// Null until InstantiateCollisionObject runs; the same object is also stored in the base
        /// class's physicBody.
        /// </summary>
        internal RigidBody Body;

        public BulletRigidBody3D(
                BulletPhysicManager3D simulation3D,
            RigidBodyDef3D rigidBodyDef)
            : base(simulation3D, rigidBodyDef)
        {
        }

        public ActivationState ActivationState
        {
            get
            {
                if (this.Body != null)
                {
                    // The cast maps by numeric value, so the Evergine and Bullet activation enums
                    // must keep matching values.
                    return (ActivationState)this.Body.ActivationState;
                }

                return ActivationState.ActiveTag;
            }

            // With no body the assigned value is discarded, not stored for later.
            set
            {
                if (this.Body != null)
                {
                    this.Body.ActivationState = (BulletSharp.ActivationState)value;
                }
            }
        }

        public override bool IsKinematicObject
        {
            // Reads the cached type, so the answer is valid even before the Bullet body exists.
            get { return this.type == RigidBodyType3D.Kinematic; }
        }

        public override bool IsStaticObject { get { return false; } }

        public RigidBodyType3D Type
        {
            get
            {
                return this.type;
            }

            set
            {
                this.type = value;

                if (this.Body != null)
                {
                    if (this.type == RigidBodyType3D.Kinematic)
                    {
                        // Kinematic bodies get the kinematic flag and DisableDeactivation, so
                        // Bullet never lets them fall asleep while they are moved from outside.
                        this.Body.CollisionFlags |= CollisionFlags.KinematicObject;
                        this.Body.ActivationState = BulletSharp.ActivationState.DisableDeactivation;
                    }
                    else
                    {
                        this.Body.CollisionFlags &= ~CollisionFlags.KinematicObject;
                        // Forces the body back to the active state, so it can deactivate normally
                        // again after the switch back from Kinematic.
                        this.Body.ForceActivationState(BulletSharp.ActivationState.ActiveTag);
                    }
                }

                // Runs even without a body (then it does nothing); with a body it zeroes Bullet's
                // mass for any non-Dynamic type.
                this.RefreshMassProps();
            }
        }

        public float Mass
        {
            get
            {
                return this.mass;
            }

            set
            {
                this.mass = value;
                // Example: setting Mass to 5 on a Kinematic body keeps Bullet's mass at 0, but the
                // 5 is used as soon as Type becomes Dynamic.
                this.RefreshMassProps();
            }
        }

        public RigidBody3DFlags RigidBodyFlags
        {
            get
            {
                if (this.Body == null)
                {
                    return RigidBody3DFlags.EnableGyroscopicForce;
                }

                // Flags are cast by numeric value between the Evergine and Bullet enums; with no
                // body the getter reports EnableGyroscopicForce.
                return (RigidBody3DFlags)this.Body.Flags;
            }

            set
            {
                if (this.Body != null)
                {
                    this.Body.Flags = (RigidBodyFlags)value;
                }
            }
        }

        public Vector3 Gravity
        {
            get
            {
                if (this.Body == null)
                {
                    return Vector3.Zero;
                }

                // Gravity goes to and from Bullet as is, with no PhysicWorldResolution scaling.
                return this.Body.Gravity;
            }

            set
            {
                if (this.Body != null)
                {
                    this.Body.Gravity = value;
                }
            }
        }

        /// <summary>
        /// The damping and sleeping-threshold properties are read-only here; they are changed
        /// through SetDamping and SetSleepingThresholds.
        /// </summary>
        public float LinearDamping
        {
            get
            {
                if (this.Body == null)
                {
                    return 0.0f;
                }

                return this.Body.LinearDamping;
            }
        }

        public float AngularDamping
        {
            get
            {
                if (this.Body == null)
                {
                    return 0.0f;
                }

                return this.Body.AngularDamping;
            }
        }

        public float LinearSleepingThreshold
        {
            get
            {
                if (this.Body == null)
                {
                    return 0.0f;
                }

                return this.Body.LinearSleepingThreshold;
            }
        }

        public float AngularSleepingThreshold
        {
            get
            {
                if (this.Body == null)
                {
                    return 0.0f;
                }

                return this.Body.AngularSleepingThreshold;
            }
        }

        /// <summary>
        /// Per-axis multiplier Bullet applies to linear motion; it reads as Vector3.One when no
        /// body exists.
        /// </summary>
        public Vector3 LinearFactor
        {
            get
            {
                if (this.Body == null)
                {
                    return Vector3.One;
                }

                return this.Body.LinearFactor;
            }

            set
            {
                if (this.Body != null)
                {
                    this.Body.LinearFactor = value;
                }
            }
        }

        [DontRenderProperty]
        public Vector3 LinearVelocity
        {
            get
            {
                if (this.Body == null)
                {
                    return Vector3.Zero;
                }

                // Velocities pass through unscaled, unlike the force, impulse and
                // velocity-at-point calls below.
                return this.Body.LinearVelocity;
            }

            set
            {
                if (this.Body != null)
                {
                    this.Body.LinearVelocity = value;
                }
            }
        }

        [DontRenderProperty]
        public Vector3 AngularVelocity
        {
            get
            {
                if (this.Body == null)
                {
                    return Vector3.Zero;
                }

                return this.Body.AngularVelocity;
            }
            set
            {
                if (this.Body != null)
                {
                    this.Body.AngularVelocity = value;
                }
            }
        }

        public float InvMass
        {
            get
            {
                if (this.Body == null)
                {
                    return 0.0f;
                }

                // Bullet reports 0 here for any body that RefreshMassProps gave zero mass, which
                // covers every non-Dynamic type.
                return this.Body.InvMass;
            }
        }

        public Matrix4x4 InvInertiaTensorWorld
        {
            get
            {
                if (this.Body == null)
                {
                    return Matrix4x4.Identity;
                }

                return this.Body.InvInertiaTensorWorld;
            }
        }

        public Matrix4x4 CenterOfMassTransform
        {
            get
            {
                if (this.Body == null)
                {
                    return Matrix4x4.Identity;
                }

                return this.Body.CenterOfMassTransform;
            }

            set
            {
                if (this.Body != null)
                {
                    this.Body.CenterOfMassTransform = value;
                }
            }
        }

        public Vector3 CenterOfMassPosition
        {
            get
            {
                if (this.Body == null)
                {
                    return Vector3.Zero;
                }

                return this.Body.CenterOfMassPosition;
            }
        }

        public Vector3 TotalForce
        {
            get
            {
                if (this.Body == null)
                {
                    return Vector3.Zero;
                }

                return this.Body.TotalForce;
            }
        }

        public Vector3 TotalTorque
        {
            get
            {
                if (this.Body == null)
                {
                    return Vector3.Zero;
                }

                return this.Body.TotalTorque;
            }
        }

        public Vector3 InvInertiaDiagLocal
        {
            get
            {
                if (this.Body == null)
                {
                    return Vector3.Zero;
                }

                return this.Body.InvInertiaDiagLocal;
            }

            set
            {
                if (this.Body != null)
                {
                    this.Body.InvInertiaDiagLocal = value;
                }
            }
        }

        public Quaternion Orientation
        {
            get
            {
                if (this.Body == null)
                {
                    return Quaternion.Identity;
                }

                return this.Body.Orientation;
            }
        }

        public BoundingBox Aabb
        {
            get
            {
                if (this.Body == null)
                {
                    return default(BoundingBox);
                }

                var result = default(BoundingBox);
                // GetAabb writes straight into the Min and Max fields of the local box.
                this.Body.GetAabb(out result.Min, out result.Max);
                return result;
            }
        }

        public Vector3 AngularFactor
        {
            get
            {
                if (this.Body == null)
                {
                    return Vector3.Zero;
                }

                return this.Body.AngularFactor;
            }

            set
            {
                if (this.Body != null)
                {
                    this.Body.AngularFactor = value;
                }
            }
        }

        public Vector3 LocalInertia
        {
            get
            {
                if (this.Body == null)
                {
                    return Vector3.Zero;
                }

                return this.Body.LocalInertia;
            }
        }

        public bool IsInWorld
        {
            get
            {
                if (this.Body == null)
                {
                    return false;
                }

                return this.Body.IsInWorld;
            }
        }

        public override void AddColliderShape(IColliderShape3D shape)
        {
            // The collider shape is what inertia is computed from, so mass properties are
            // recomputed after the base class changes the shapes.
            base.AddColliderShape(shape);
            this.RefreshMassProps();
        }

        public override void RemoveColliderShape(IColliderShape3D shape)
        {
            base.RemoveColliderShape(shape);
            this.RefreshMassProps();
        }

        public override void SetTransform(Vector3 position, Quaternion orientation, Vector3 scale)
        {
            if (this.Body != null)
            {
                // With no body the whole call is ignored, including the base transform update.
                if (this.IsKinematicObject)
                {
                    this.ComputeTransform(ref position, ref orientation, out Matrix4x4 transform);
                    // Kinematic bodies are moved only through their motion state, and scale is not
                    // passed on this path.
                    this.Body.MotionState.SetWorldTransform(ref transform);
                }
                else
                {
                    // Non-kinematic bodies take the base transform update, after which mass and
                    // inertia are recomputed from the current shape.
                    base.SetTransform(position, orientation, scale);
                    this.RefreshMassProps();
                }
            }
        }

        public void ResetMassProperty(float mass, Vector3 inertia)
        {
            // Sets Bullet's mass directly and bypasses the mass and type fields, so the next
            // RefreshMassProps call overwrites these values.
            this.Body?.SetMassProps(mass, inertia);
        }

        public void WakeUp()
        {
            // Bullet's Activate(false) wakes a sleeping dynamic body but leaves static and
            // kinematic objects' activation state unchanged.
            this.Body?.Activate(false);
        }

        public void ApplyGravity()
        {
            this.Body?.ApplyGravity();
        }

        public void ApplyDamping(float step)
        {
            this.Body?.ApplyDamping(step);
        }

        public void IntegrateVelocities(float step)
        {
            if (this.Body != null)
            {
                this.Body.Activate(false);
                this.Body.IntegrateVelocities(step);
            }
        }

        public void ApplyCentralForce(Vector3 force)
        {
            if (this.Body != null)
            {
                // Waking first keeps a sleeping body from carrying the force without moving.
                this.Body.Activate(false);
                // The central force is scaled like the other force and impulse calls here.
                this.Body.ApplyCentralForce(force * this.Simulation3D.PhysicWorldResolution);
            }
        }

        /// <summary>
        /// Example for the scaled calls: with a resolution of 10, a torque of (0, 1, 0) reaches
        /// Bullet as (0, 10, 0).
        /// </summary>
        public void ApplyTorque(Vector3 torque)
        {
            if (this.Body != null)
            {
                this.Body.Activate(false);
                this.Body.ApplyTorque(torque * this.Simulation3D.PhysicWorldResolution);
            }
        }

        public void ApplyForce(Vector3 force, Vector3 relativePosition)
        {
            if (this.Body != null)
            {
                this.Body.Activate(false);
                // Only the force is scaled; relativePosition is passed to Bullet unchanged.
                this.Body.ApplyForce(force * this.Simulation3D.PhysicWorldResolution, relativePosition);
            }
        }

        public void ApplyCentralImpulse(Vector3 impulse)
        {
            if (this.Body != null)
            {
                this.Body.Activate(false);
                this.Body.ApplyCentralImpulse(impulse * this.Simulation3D.PhysicWorldResolution);
            }
        }

        public void ApplyTorqueImpulse(Vector3 torque)
        {
            if (this.Body != null)
            {
                this.Body?.Activate(false);
                this.Body?.ApplyTorqueImpulse(torque * this.Simulation3D.PhysicWorldResolution);
            }
        }

        public void ApplyImpulse(Vector3 impulse, Vector3 relativePosition)
        {
            // No explicit null block here, but the null-conditional calls give the same no-op when
            // the body is missing.
            this.Body?.Activate(false);
            this.Body?.ApplyImpulse(impulse * this.Simulation3D.PhysicWorldResolution, relativePosition);
        }

        public void ClearForces()
        {
            this.Body?.ClearForces();
        }

        public void UpdateInertiaTensor()
        {
            this.Body?.UpdateInertiaTensor();
        }

        public Vector3 GetVelocityInLocalPoint(Vector3 relativePosition)
        {
            if (this.Body != null)
            {
                // Bullet's result is divided by the resolution; with a resolution of 10, a Bullet
                // speed of 20 is returned as 2.
                return this.Body.GetVelocityInLocalPoint(relativePosition) / this.Simulation3D.PhysicWorldResolution;
            }

            return Vector3.Zero;
        }

        public float ComputeImpulseDenominator(Vector3 pos, Vector3 normal)
        {
            if (this.Body != null)
            {
                // Both impulse denominators are divided by the resolution like the other values
                // read back from Bullet.
                return this.Body.ComputeImpulseDenominator(pos, normal) / this.Simulation3D.PhysicWorldResolution;
            }

            return 0.0f;
        }

        public float ComputeAngularImpulseDenominator(Vector3 axis)
        {
            if (this.Body != null)
            {
                return this.Body.ComputeAngularImpulseDenominator(axis) / this.Simulation3D.PhysicWorldResolution;
            }

            return 0.0f;
        }

        public void UpdateDeactivation(float step)
        {
            this.Body?.UpdateDeactivation(step);
        }

        public bool WantsSleeping()
        {
            // Reports false when there is no body.
            return this.Body != null && this.Body.WantsSleeping();
        }

        public Vector3 ComputeGyroscopicImpulseImplicit_World(float step)
        {
            if (this.Body != null)
            {
                // All three gyroscopic results are divided by the resolution before being
                // returned.
                return this.Body.ComputeGyroscopicImpulseImplicitWorld(step) / this.Simulation3D.PhysicWorldResolution;
            }

            return Vector3.Zero;
        }

        public Vector3 ComputeGyroscopicImpulseImplicit_Body(float step)
        {
            if (this.Body != null)
            {
                return this.Body.ComputeGyroscopicImpulseImplicitBody(step) / this.Simulation3D.PhysicWorldResolution;
            }

            return Vector3.Zero;
        }

        public Vector3 ComputeGyroscopicForceExplicit(float step)
        {
            if (this.Body != null)
            {
                return this.Body.ComputeGyroscopicForceExplicit(step) / this.Simulation3D.PhysicWorldResolution;
            }

            return Vector3.Zero;
        }

        public void SetDamping(float linearDamping, float angularDamping)
        {
            // Without a body this does nothing, and the values are not kept for later.
            this.Body?.SetDamping(linearDamping, angularDamping);
        }

        public void SetSleepingThresholds(float linear, float angular)
        {
            this.Body?.SetSleepingThresholds(linear, angular);
        }

        /// <summary>
        /// Visualisation is disabled as soon as any collider has DebugDraw off; with no colliders
        /// the flag stays cleared and the body is drawn.
        /// </summary>
        private void RefreshDebugDrawFlag()
        {
            if (this.Body == null)
            {
                return;
            }

            bool debugDraw = true;
            foreach (var collider in this.colliders)
            {
                debugDraw &= collider.DebugDraw;
            }

            if (debugDraw == false)
            {
                this.Body.CollisionFlags |= CollisionFlags.DisableVisualizeObject;
            }
            else
            {
                this.Body.CollisionFlags &= ~CollisionFlags.DisableVisualizeObject;
            }
        }

        protected override void InstantiateCollisionObject(PhysicBodyDef3D bodyDef)
        {
            // Only a RigidBodyDef3D is accepted; any other definition leaves rigidBodyDef null,
            // and the next line throws a NullReferenceException.
            RigidBodyDef3D rigidBodyDef = bodyDef as RigidBodyDef3D;
            this.mass = rigidBodyDef.Mass;

            // The start position is converted to physics-world units with unit scale, and the
            // centre-of-mass offset goes to the motion state.
            DefaultMotionState state = new DefaultMotionState(
                Matrix4x4.CreateFromTRS(
                    rigidBodyDef.Position * this.Simulation3D.PhysicWorldResolution,
                    rigidBodyDef.Orientation,
                    Vector3.One),
                rigidBodyDef.CenterOfMassOffset);

            // The cached mass is used even for non-Dynamic types; the Type assignment below
            // corrects Bullet's mass through RefreshMassProps.
            var bodyConstructionInfo = new RigidBodyConstructionInfo(this.mass, state, this.collider.InternalShape)
            {
                LinearDamping = rigidBodyDef.LinearDamping,
                AngularDamping = rigidBodyDef.AngularDamping,
                Friction = rigidBodyDef.Friction,
                RollingFriction = rigidBodyDef.RollingFriction,
                Restitution = rigidBodyDef.Restitution,
                LinearSleepingThreshold = rigidBodyDef.LinearSleepingThreshold,
                AngularSleepingThreshold = rigidBodyDef.AngularSleepingThreshold,
                AdditionalDamping = rigidBodyDef.AdditionalDamping,
                AdditionalDampingFactor = rigidBodyDef.AdditionalDampingFactor,
                AdditionalLinearDampingThresholdSqr = rigidBodyDef.AdditionalLinearDampingThresholdSqr,
                AdditionalAngularDampingThresholdSqr = rigidBodyDef.AdditionalAngularDampingThresholdSqr,
                AdditionalAngularDampingFactor = rigidBodyDef.AdditionalAngularDampingFactor,
            };
            this.Body = new RigidBody(bodyConstructionInfo)
            {
                UserObject = this,
            };
            this.physicBody = this.Body;

            // Type must be assigned after Body exists, because only then does the setter apply the
            // kinematic flags and deactivation state.
            this.Type = rigidBodyDef.Type;

            this.RefreshMassProps();

            // These property setters all need Body, so they come after it is created; velocities
            // are stored unscaled.
            this.LinearVelocity = rigidBodyDef.LinearVelocity;
            this.AngularVelocity = rigidBodyDef.AngularVelocity;
            this.AngularFactor = rigidBodyDef.AngularFactor;
            this.LinearFactor = rigidBodyDef.LinearFactor;

            this.CcdMotionThreshold = rigidBodyDef.CcdMotionThreshold;
            this.CcdSweptSphereRadius = rigidBodyDef.CcdSweptSphereRadius;

            // Without the override, the body keeps whatever gravity Bullet gives it.
            if (rigidBodyDef.OverrideGravity == true)
            {
                this.Body.Gravity = rigidBodyDef.Gravity;
            }
        }

        protected override void BaseAddToWorld()
        {
            // If the manager or its world is null, the body is silently not added; the collision
            // category and mask are passed as ints.
            this.Simulation3D?.World?.AddRigidBody(this.Body, (int)this.collisionCategories, (int)this.maskBits);
        }

        protected override void BaseRemoveFromWorld()
        {
            this.Simulation3D?.World?.RemoveRigidBody(this.Body);
        }

        /// <summary>
        /// Example: a Kinematic body with mass 5 gets localMass 0, so Bullet treats it as
        /// immovable; a Dynamic body with mass 2 gets 2 and an inertia computed from its shape.
        /// </summary>
        internal void RefreshMassProps()
        {
            if (this.Body != null)
            {
                float localMass = this.type == RigidBodyType3D.Dynamic ? this.mass : 0.0f;

                Vector3 inertia = default(Vector3);
                // An empty collider keeps a zero inertia vector and does not ask its shape to
                // compute one.
                if (!(this.collider is BulletEmptyCollider3D))
                {
                    inertia = this.Body.CollisionShape.CalculateLocalInertia(localMass);
                }

                this.Body.SetMassProps(localMass, inertia);
                // Recomputes the world-space inverse inertia from the new local values and the
                // current orientation, so later velocity updates use them.
                this.Body.UpdateInertiaTensor();
            }
        }
    }
}
