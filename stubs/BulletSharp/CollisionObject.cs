// Plain stand-in: collision objects and rigid bodies keep their transforms and properties (no dynamics); the world's ray and sweep tests read them for real.
using System;
using System.Collections.Generic;
using Evergine.Mathematics;

namespace BulletSharp
{
    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        StaticObject = 1,
        KinematicObject = 2,
        NoContactResponse = 4,
        CustomMaterialCallback = 8,
        CharacterObject = 16,
        DisableVisualizeObject = 32,
        DisableSpuCollisionProcessing = 64,
        HasContactStiffnessDamping = 128,
        HasCustomDebugRenderingColor = 256,
        HasFrictionAnchor = 512,
        HasCollisionSoundTrigger = 1024,
    }

    public enum ActivationState
    {
        Undefined = 0,
        ActiveTag = 1,
        IslandSleeping = 2,
        WantsDeactivation = 3,
        DisableDeactivation = 4,
        DisableSimulation = 5,
    }

    [Flags]
    public enum RigidBodyFlags
    {
        None = 0,
        DisableWorldGravity = 1,
        EnableGyroscopicForceExplicit = 2,
        EnableGyroscopicForceImplicitWorld = 4,
        EnableGyroscopicForceImplicitBody = 8,
        EnableGyroscopicForce = EnableGyroscopicForceImplicitBody,
    }

    public class BroadphaseProxy
    {
        public int CollisionFilterGroup { get; set; }

        public int CollisionFilterMask { get; set; }

        public object ClientObject { get; internal set; }
    }

    public static class EvergineBulletHelpers
    {
        private static readonly Dictionary<IntPtr, CollisionObject> Objects = new Dictionary<IntPtr, CollisionObject>();
        private static long nextId = 1;

        internal static IntPtr Register(CollisionObject obj)
        {
            lock (Objects)
            {
                var ptr = new IntPtr(nextId++);
                Objects[ptr] = obj;
                return ptr;
            }
        }

        internal static void Unregister(IntPtr ptr)
        {
            lock (Objects)
            {
                Objects.Remove(ptr);
            }
        }

        public static object GetCollisionObjectFromPtr(IntPtr ptr)
        {
            lock (Objects)
            {
                return Objects.TryGetValue(ptr, out var obj) ? obj : null;
            }
        }
    }

    public class CollisionObject : IDisposable
    {
        private Matrix4x4 worldTransform = MathConv.Identity;

        public CollisionObject()
        {
            // Native is a counter key into the EvergineBulletHelpers table, not the address of a
            // native Bullet object as in BulletSharp. GetCollisionObjectFromPtr finds this object
            // only until Dispose unregisters the key.
            this.Native = EvergineBulletHelpers.Register(this);
            this.InterpolationWorldTransform = MathConv.Identity;
        }

        public IntPtr Native { get; private set; }

        public object UserObject { get; set; }

        public CollisionShape CollisionShape { get; set; }

        public CollisionFlags CollisionFlags { get; set; }

        /// <summary>
        /// The setter always stores the value. In Bullet, a plain state change is ignored while the
        /// state is DisableDeactivation or DisableSimulation, and only ForceActivationState
        /// overrides it.
        /// </summary>
        public ActivationState ActivationState { get; set; } = ActivationState.ActiveTag;

        public void ForceActivationState(ActivationState newState) => this.ActivationState = newState;

        public BroadphaseProxy BroadphaseHandle { get; internal set; }

        public float Friction { get; set; } = 0.5f;

        public float Restitution { get; set; }

        public float RollingFriction { get; set; }

        public float SpinningFriction { get; set; }

        public Vector3 AnisotropicFriction { get; set; } = Vector3.One;

        public float CcdMotionThreshold { get; set; }

        public float CcdSweptSphereRadius { get; set; }

        public int CompanionId { get; set; } = -1;

        public float ContactDamping { get; internal set; } = 0.1f;

        public float ContactStiffness { get; internal set; } = 1e18f;

        public float ContactProcessingThreshold { get; set; } = 1e18f;

        public float DeactivationTime { get; set; }

        public float HitFraction { get; set; } = 1;

        public int IslandTag { get; set; } = -1;

        public Vector3 InterpolationAngularVelocity { get; set; }

        public Vector3 InterpolationLinearVelocity { get; set; }

        public Matrix4x4 InterpolationWorldTransform { get; set; }

        public bool HasContactResponse => (this.CollisionFlags & CollisionFlags.NoContactResponse) == 0;

        public bool IsStaticObject => (this.CollisionFlags & CollisionFlags.StaticObject) != 0;

        public bool IsKinematicObject => (this.CollisionFlags & CollisionFlags.KinematicObject) != 0;

        public bool IsStaticOrKinematicObject => (this.CollisionFlags & (CollisionFlags.StaticObject | CollisionFlags.KinematicObject)) != 0;

        public bool IsActive => this.ActivationState != ActivationState.IslandSleeping && this.ActivationState != ActivationState.DisableSimulation;

        public virtual Matrix4x4 WorldTransform
        {
            get => this.worldTransform;
            set => this.worldTransform = value;
        }

        public void GetWorldTransform(out Matrix4x4 transform)
        {
            transform = this.WorldTransform;
        }

        public void Activate(bool forceActivation = false)
        {
            if (forceActivation || (this.CollisionFlags & (CollisionFlags.StaticObject | CollisionFlags.KinematicObject)) == 0)
            {
                if (this.ActivationState != ActivationState.DisableDeactivation && this.ActivationState != ActivationState.DisableSimulation)
                {
                    this.ActivationState = ActivationState.ActiveTag;
                }

                this.DeactivationTime = 0;
            }
        }

        public virtual void Dispose()
        {
            if (this.Native != IntPtr.Zero)
            {
                EvergineBulletHelpers.Unregister(this.Native);
                this.Native = IntPtr.Zero;
            }
        }
    }

    public class GhostObject : CollisionObject
    {
        public GhostObject()
        {
            this.CollisionFlags = CollisionFlags.NoContactResponse;
        }
    }

    public class PairCachingGhostObject : GhostObject
    {
    }

    public abstract class MotionState : IDisposable
    {
        public abstract void GetWorldTransform(out Matrix4x4 worldTrans);

        public abstract void SetWorldTransform(ref Matrix4x4 worldTrans);

        public Matrix4x4 WorldTransform
        {
            get
            {
                this.GetWorldTransform(out var m);
                return m;
            }

            set => this.SetWorldTransform(ref value);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Keeps the graphics transform; the centre of mass frame is the offset taken off it.
    /// </summary>
    public class DefaultMotionState : MotionState
    {
        public DefaultMotionState(Matrix4x4 startTrans, Matrix4x4 centerOfMassOffset)
        {
            this.GraphicsWorldTrans = startTrans;
            this.CenterOfMassOffset = centerOfMassOffset;
            this.StartWorldTrans = startTrans;
        }

        public DefaultMotionState(Matrix4x4 startTrans)
            : this(startTrans, MathConv.Identity)
        {
        }

        public Matrix4x4 GraphicsWorldTrans { get; set; }

        public Matrix4x4 CenterOfMassOffset { get; set; }

        public Matrix4x4 StartWorldTrans { get; set; }

        public override void GetWorldTransform(out Matrix4x4 worldTrans)
        {
            worldTrans = MathConv.Mul(MathConv.Inverse(this.CenterOfMassOffset), this.GraphicsWorldTrans);
        }

        public override void SetWorldTransform(ref Matrix4x4 worldTrans)
        {
            this.GraphicsWorldTrans = MathConv.Mul(this.CenterOfMassOffset, worldTrans);
        }
    }

    public class RigidBodyConstructionInfo : IDisposable
    {
        public RigidBodyConstructionInfo(float mass, MotionState motionState, CollisionShape collisionShape)
            : this(mass, motionState, collisionShape, Vector3.Zero)
        {
        }

        public RigidBodyConstructionInfo(float mass, MotionState motionState, CollisionShape collisionShape, Vector3 localInertia)
        {
            this.Mass = mass;
            this.MotionState = motionState;
            this.CollisionShape = collisionShape;
            this.LocalInertia = localInertia;
            this.StartWorldTransform = MathConv.Identity;
        }

        public float Mass { get; set; }

        public MotionState MotionState { get; set; }

        public CollisionShape CollisionShape { get; set; }

        public Vector3 LocalInertia { get; set; }

        public Matrix4x4 StartWorldTransform { get; set; }

        public float LinearDamping { get; set; }

        public float AngularDamping { get; set; }

        public float Friction { get; set; } = 0.5f;

        public float RollingFriction { get; set; }

        public float SpinningFriction { get; set; }

        public float Restitution { get; set; }

        public float LinearSleepingThreshold { get; set; } = 0.8f;

        public float AngularSleepingThreshold { get; set; } = 1f;

        public bool AdditionalDamping { get; set; }

        public float AdditionalDampingFactor { get; set; } = 0.005f;

        public float AdditionalLinearDampingThresholdSqr { get; set; } = 0.01f;

        public float AdditionalAngularDampingThresholdSqr { get; set; } = 0.01f;

        public float AdditionalAngularDampingFactor { get; set; } = 0.01f;

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Rigid body record. Forces and impulses are accumulated into the stored force and velocity
    /// values; nothing integrates them over time, since no dynamics run in this stand-in.
    /// </summary>
    public class RigidBody : CollisionObject
    {
        private float inverseMass;
        private Vector3 gravity;

        public RigidBody(RigidBodyConstructionInfo info)
        {
            this.MotionState = info.MotionState;
            this.CollisionShape = info.CollisionShape;
            // Copied as given, while Bullet passes both dampings through its damping setter, which
            // clamps them to 0..1, so out-of-range values from the construction info stay
            // unclamped here. The info's additional-damping settings are not carried over, though
            // Bullet copies them into the body.
            this.LinearDamping = info.LinearDamping;
            this.AngularDamping = info.AngularDamping;
            this.Friction = info.Friction;
            this.RollingFriction = info.RollingFriction;
            this.SpinningFriction = info.SpinningFriction;
            this.Restitution = info.Restitution;
            this.LinearSleepingThreshold = info.LinearSleepingThreshold;
            this.AngularSleepingThreshold = info.AngularSleepingThreshold;
            if (info.MotionState != null)
            {
                info.MotionState.GetWorldTransform(out var start);
                this.WorldTransform = start;
            }
            else
            {
                this.WorldTransform = info.StartWorldTransform;
            }

            this.InterpolationWorldTransform = this.WorldTransform;
            this.SetMassProps(info.Mass, info.LocalInertia);
        }

        public MotionState MotionState { get; set; }

        public RigidBodyFlags Flags { get; set; }

        public Vector3 Gravity
        {
            get => this.gravity;
            set => this.gravity = value;
        }

        public float LinearDamping { get; private set; }

        public float AngularDamping { get; private set; }

        public float LinearSleepingThreshold { get; private set; }

        public float AngularSleepingThreshold { get; private set; }

        public Vector3 LinearFactor { get; set; } = Vector3.One;

        public Vector3 AngularFactor { get; set; } = Vector3.One;

        public Vector3 LinearVelocity { get; set; }

        public Vector3 AngularVelocity { get; set; }

        public float InvMass => this.inverseMass;

        public Vector3 InvInertiaDiagLocal { get; set; }

        public Vector3 LocalInertia => new Vector3(
            this.InvInertiaDiagLocal.X != 0 ? 1 / this.InvInertiaDiagLocal.X : 0,
            this.InvInertiaDiagLocal.Y != 0 ? 1 / this.InvInertiaDiagLocal.Y : 0,
            this.InvInertiaDiagLocal.Z != 0 ? 1 / this.InvInertiaDiagLocal.Z : 0);

        public Matrix4x4 InvInertiaTensorWorld { get; private set; } = MathConv.Identity;

        public Vector3 TotalForce { get; private set; }

        public Vector3 TotalTorque { get; private set; }

        public bool IsInWorld { get; internal set; }

        public Matrix4x4 CenterOfMassTransform
        {
            get => this.WorldTransform;
            // Only the world transform changes here. Bullet's setCenterOfMassTransform also resets
            // the interpolation transform and velocities and recomputes the world inertia tensor,
            // so InvInertiaTensorWorld stays stale until UpdateInertiaTensor is called.
            set => this.WorldTransform = value;
        }

        public Vector3 CenterOfMassPosition => MathConv.Translation(this.WorldTransform);

        public Quaternion Orientation => MathConv.ToQuaternion(this.WorldTransform);

        public void GetAabb(out Vector3 aabbMin, out Vector3 aabbMax)
        {
            this.CollisionShape.GetAabb(this.WorldTransform, out aabbMin, out aabbMax);
        }

        public void SetMassProps(float mass, Vector3 inertia)
        {
            if (mass == 0)
            {
                this.CollisionFlags |= CollisionFlags.StaticObject;
                this.inverseMass = 0;
            }
            else
            {
                this.CollisionFlags &= ~CollisionFlags.StaticObject;
                this.inverseMass = 1 / mass;
            }

            this.InvInertiaDiagLocal = new Vector3(
                inertia.X != 0 ? 1 / inertia.X : 0,
                inertia.Y != 0 ? 1 / inertia.Y : 0,
                inertia.Z != 0 ? 1 / inertia.Z : 0);
        }

        /// <summary>
        /// World inverse inertia: R^T * diag * R with R the body rotation.
        /// </summary>
        public void UpdateInertiaTensor()
        {
            var r = Affine.From(this.WorldTransform);
            r.T = V3d.Zero;
            var d = new V3d(this.InvInertiaDiagLocal);
            var scaled = r;
            scaled.M11 *= d.X; scaled.M12 *= d.X; scaled.M13 *= d.X;
            scaled.M21 *= d.Y; scaled.M22 *= d.Y; scaled.M23 *= d.Y;
            scaled.M31 *= d.Z; scaled.M32 *= d.Z; scaled.M33 *= d.Z;
            var rt = new Affine { M11 = r.M11, M12 = r.M21, M13 = r.M31, M21 = r.M12, M22 = r.M22, M23 = r.M32, M31 = r.M13, M32 = r.M23, M33 = r.M33 };
            this.InvInertiaTensorWorld = Affine.Mul(rt, scaled).ToMatrix();
        }

        private Vector3 InvInertiaTimes(Vector3 v) => MathConv.TransformVector(v, this.InvInertiaTensorWorld);

        public void ApplyGravity()
        {
            if (!this.IsStaticOrKinematicObject)
            {
                this.ApplyCentralForce(this.gravity * (this.inverseMass != 0 ? 1 / this.inverseMass : 0));
            }
        }

        public void ApplyDamping(float timeStep)
        {
            // Only the plain damping is applied; Bullet also applies its additional damping when
            // that option is on, and this body has no such option.
            this.LinearVelocity *= MathF.Pow(1 - this.LinearDamping, timeStep);
            this.AngularVelocity *= MathF.Pow(1 - this.AngularDamping, timeStep);
        }

        public void IntegrateVelocities(float step)
        {
            if (this.IsStaticOrKinematicObject)
            {
                return;
            }

            this.LinearVelocity += this.TotalForce * (this.inverseMass * step);
            // Nothing caps the angular velocity here, while Bullet scales it down when it would
            // turn the body by more than half pi in one step.
            this.AngularVelocity += this.InvInertiaTimes(this.TotalTorque) * step;
        }

        public void ApplyCentralForce(Vector3 force) => this.TotalForce += force * this.LinearFactor;

        public void ApplyTorque(Vector3 torque) => this.TotalTorque += torque * this.AngularFactor;

        public void ApplyForce(Vector3 force, Vector3 relPos)
        {
            this.ApplyCentralForce(force);
            this.ApplyTorque(Vector3.Cross(relPos, force * this.LinearFactor));
        }

        public void ApplyCentralImpulse(Vector3 impulse) => this.LinearVelocity += impulse * this.LinearFactor * this.inverseMass;

        public void ApplyTorqueImpulse(Vector3 torque) => this.AngularVelocity += this.InvInertiaTimes(torque * this.AngularFactor);

        public void ApplyImpulse(Vector3 impulse, Vector3 relPos)
        {
            if (this.inverseMass != 0)
            {
                this.ApplyCentralImpulse(impulse);
                this.ApplyTorqueImpulse(Vector3.Cross(relPos, impulse * this.LinearFactor));
            }
        }

        public void ClearForces()
        {
            this.TotalForce = Vector3.Zero;
            this.TotalTorque = Vector3.Zero;
        }

        public Vector3 GetVelocityInLocalPoint(Vector3 relPos) => this.LinearVelocity + Vector3.Cross(this.AngularVelocity, relPos);

        public float ComputeImpulseDenominator(Vector3 pos, Vector3 normal)
        {
            var r0 = pos - this.CenterOfMassPosition;
            var c0 = Vector3.Cross(r0, normal);
            var vec = Vector3.Cross(this.InvInertiaTimes(c0), r0);
            return this.inverseMass + Vector3.Dot(normal, vec);
        }

        public float ComputeAngularImpulseDenominator(Vector3 axis) => Vector3.Dot(axis, this.InvInertiaTimes(axis));

        // Gyroscopic terms belong to the dynamics, which this stand-in does not run.
        public Vector3 ComputeGyroscopicImpulseImplicitWorld(float step) => Vector3.Zero;

        public Vector3 ComputeGyroscopicImpulseImplicitBody(float step) => Vector3.Zero;

        public Vector3 ComputeGyroscopicForceExplicit(float maxGyroscopicForce) => Vector3.Zero;

        public void SetDamping(float linearDamping, float angularDamping)
        {
            this.LinearDamping = Math.Min(Math.Max(linearDamping, 0), 1);
            this.AngularDamping = Math.Min(Math.Max(angularDamping, 0), 1);
        }

        public void SetSleepingThresholds(float linear, float angular)
        {
            this.LinearSleepingThreshold = linear;
            this.AngularSleepingThreshold = angular;
        }

        public void UpdateDeactivation(float timeStep)
        {
            if (this.ActivationState == ActivationState.IslandSleeping || this.ActivationState == ActivationState.DisableDeactivation)
            {
                return;
            }

            if (this.LinearVelocity.LengthSquared() < this.LinearSleepingThreshold * this.LinearSleepingThreshold &&
                this.AngularVelocity.LengthSquared() < this.AngularSleepingThreshold * this.AngularSleepingThreshold)
            {
                this.DeactivationTime += timeStep;
            }
            else
            {
                this.DeactivationTime = 0;
                this.ActivationState = ActivationState.ActiveTag;
            }
        }

        public bool WantsSleeping()
        {
            if (this.ActivationState == ActivationState.DisableDeactivation)
            {
                return false;
            }

            if (this.ActivationState == ActivationState.IslandSleeping || this.ActivationState == ActivationState.WantsDeactivation)
            {
                return true;
            }

            // The 2-second threshold is fixed in this stub. Bullet reads it from a global
            // deactivation time that defaults to 2, and never reports sleeping when deactivation
            // is globally disabled or that time is zero.
            return this.DeactivationTime > 2.0f;
        }
    }
}
