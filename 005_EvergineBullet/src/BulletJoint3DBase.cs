/*
 * Maps the engine's joint interface onto a native Bullet constraint that each subclass supplies
 * through Joint. Most members read or write that constraint directly and need it to exist; only
 * BodyA and BodyB allow it to be null. Internal callers report breakage through FireOnBroke, and
 * Dispose unregisters the joint from the manager's breakable tracking before the subclass destroys
 * the native constraint.
 */
using BulletSharp;
using Evergine.Framework.Physics3D;

namespace Evergine.Bullet
{
    /// <summary>
    /// Common part of every Bullet joint: bodies, feedback, enabling and the broke event read and
    /// write the native constraint that the typed subclass creates.
    /// </summary>
    public abstract class BulletJoint3D : IJoint3D
    {
        protected BulletPhysicManager3D simulation;
        private BulletJointFeedback3D feedback;

        public event OnBrokeEventHandler OnBroke;

        protected BulletJoint3D(BulletPhysicManager3D simulation)
        {
            this.simulation = simulation;
        }

        internal abstract TypedConstraint Joint { get; }

        public abstract object InternalJoint { get; }

        public abstract float BreakingImpulseThreshold { get; set; }

        /// <summary>
        /// Each body maps back through the native body's UserObject; one that is not an
        /// IRigidBody3D gives null.
        /// </summary>
        public IRigidBody3D BodyA => this.Joint?.RigidBodyA?.UserObject as IRigidBody3D;

        public IRigidBody3D BodyB => this.Joint?.RigidBodyB?.UserObject as IRigidBody3D;

        public float AppliedImpulse => this.Joint.AppliedImpulse;

        public float DebugDrawSize
        {
            get => this.Joint.DebugDrawSize;
            set => this.Joint.DebugDrawSize = value;
        }

        public bool NeedsFeedback
        {
            get => this.Joint.NeedsFeedback;
            set => this.Joint.NeedsFeedback = value;
        }

        /// <summary>
        /// The wrapper is created on first request while NeedsFeedback is on, then reused; with it
        /// off this returns null.
        /// </summary>
        public IJointFeedback3D JointFeedback => this.Joint.NeedsFeedback ? (this.feedback ??= new BulletJointFeedback3D(this)) : null;

        public int OverrideNumSolverIterations
        {
            get => this.Joint.OverrideNumSolverIterations;
            set => this.Joint.OverrideNumSolverIterations = value;
        }

        public bool IsEnabled
        {
            get => this.Joint.IsEnabled;
            set => this.Joint.IsEnabled = value;
        }

        internal void FireOnBroke(float jointError)
        {
            this.OnBroke?.Invoke(this, jointError);
        }

        internal abstract void DestroyJoint();

        public virtual void Dispose()
        {
            this.simulation.UnregisterBreakableJoint(this);
            this.DestroyJoint();
        }
    }
}
