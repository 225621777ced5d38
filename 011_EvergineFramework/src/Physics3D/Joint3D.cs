/*
 * Base component that owns one physics joint between the owner's rigid body and, optionally, a
 * rigid body on an entity found by path. Start resolves that entity and, once it is attached,
 * BaseCreateJoint builds the joint in three steps: FillJointDef fills a fresh K definition,
 * CreateJoint turns it into a joint and InitJoint configures it. Derived joints extend each step.
 * Settings live in fields so they outlive the joint; most are also pushed to the live joint, while
 * the connected path and the collision flag rebuild it. Scale changes on either transform reach
 * the BodyAChanged and BodyBChanged hooks, and the joint's break event is re-raised as OnBroke.
 */
using Evergine.Common.Attributes;
using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Joint3D abstract class
    /// </summary>
    /// <typeparam name="T">An IJoint3D</typeparam>
    /// <typeparam name="K">The joint definition</typeparam>
    public abstract class Joint3D<T, K> : Component, IDisposable
        where T : IJoint3D
        where K : JointDef3D<T>, new()
    {
        /// <summary>
        /// Delegate for the broke physic event
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="jointError">Float with the error</param>
        public delegate void OnBrokeEventHandler(object sender, float jointError);

        /// <summary>
        /// Delegate for the broke event
        /// </summary>
        public event OnBrokeEventHandler OnBroke;

        /// <summary>
        /// Stored for FillJointDef, which copies it into the definition, and forwarded to a live
        /// joint as its BreakingImpulseThreshold. The field starts at 0 because the constructor
        /// does not set it.
        /// </summary>
        [RenderProperty(Tooltip = "Joint Breakpoint Property. MaxValue by default")]
        public float BreakPoint
        {
            get
            {
                return this.breakpoint;
            }

            set
            {
                this.breakpoint = value;

                if (this.joint != null)
                {
                    this.joint.BreakingImpulseThreshold = this.breakpoint;
                }
            }
        }

        /// <summary>
        /// Defaults to 0.3 from the constructor. InitJoint copies it onto each newly created joint,
        /// so the value survives rebuilds.
        /// </summary>
        [RenderPropertyAsFInput(MinLimit = 0.0f, MaxLimit = float.MaxValue)]
        public float DebugDrawSize
        {
            get
            {
                return this.debugDrawSize;
            }

            set
            {
                this.debugDrawSize = value;

                if (this.joint != null)
                {
                    this.joint.DebugDrawSize = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the connected entity path.
        /// </summary>
        public virtual string ConnectedEntityPath
        {
            get
            {
                return this.connectedEntityPath;
            }

            set
            {
                // A change after Start rebuilds the joint against the newly resolved entity. If
                // the path finds nothing, CreateConnectedEntity resets it to null.
                this.RefreshJointValue<string>(ref connectedEntityPath, value);
            }
        }

        [RenderProperty(Tooltip = "Indicating whether the attached bodies should collide themselves.")]
        public bool CollideConnected
        {
            get
            {
                return this.collideConnected;
            }

            set
            {
                // Collision between the bodies is fixed in the definition, so a change after Start
                // goes through a full rebuild rather than a live update.
                this.RefreshJointValue<bool>(ref collideConnected, value);
            }
        }

        /// <summary>
        /// Gets total impulse applied.
        /// </summary>
        public float AppliedImpulse
        {
            get
            {
                // Reads 0 until a joint has been created.
                if (this.joint == null)
                {
                    return 0.0f;
                }

                return this.joint.AppliedImpulse;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether joint info is requested trough IS
        /// </summary>
        public bool NeedsFeedback
        {
            get
            {
                return this.needsFeedback;
            }

            set
            {
                this.needsFeedback = value;
                // Also copied into the definition as NeedsJointFeedback, so the setting applies to
                // joints built later.
                if (this.joint != null)
                {
                    this.joint.NeedsFeedback = value;
                }
            }
        }

        /// <summary>
        /// Gets joint feedback to be used, this feedback is the raw one then needs to be used on work frame
        /// </summary>
        public IJointFeedback3D JointFeedback
        {
            // Null while no joint exists.
            get { return this.joint?.JointFeedback; }
        }

        /// <summary>
        /// Gets or sets how many iterations are computed to solve joint restrictions
        /// </summary>
        public int OverrideNumSolverIterations
        {
            // Not kept in a field, so it reads 0 without a joint. A value set while no joint
            // exists is dropped, and a rebuilt joint does not get the previous value back.
            get
            {
                if (this.joint == null)
                {
                    return 0;
                }

                return this.joint.OverrideNumSolverIterations;
            }

            set
            {
                if (this.joint != null)
                {
                    this.joint.OverrideNumSolverIterations = value;
                }
            }
        }

        // Bodyies
        [BindComponent(true, true, BindComponentSource.Owner, null, true)]
        protected RigidBody3D rigidBody;

        /// <summary>
        /// Bound from the owner entity like rigidBody. Derived joints read its Position,
        /// Orientation and Scale when placing anchors and frames, and Dispose removes its
        /// ScaleChanged handler.
        /// </summary>
        [BindComponent(true, true, BindComponentSource.Owner, null, true)]
        protected Graphics.Transform3D transform3D;

        // Joints
        protected T joint;

        private bool needsFeedback;
        private bool collideConnected;
        private float debugDrawSize;
        private string connectedEntityPath;
        /// <summary>
        /// Entity resolved from connectedEntityPath. connectedBody is that entity's RigidBody3D and
        /// can be null even when the entity exists; FillJointDef then refuses to build unless body
        /// B is preset.
        /// </summary>
        private Entity connectedEntity;
        protected RigidBody3D connectedBody;

        // Break
        protected float breakpoint;
        /// <summary>
        /// Set true in the constructor and copied into each definition's IsActive.
        /// </summary>
        protected bool isActive;
        /// <summary>
        /// 1/√2, the threshold GetPlaneVectors uses to choose which pair of components builds the
        /// plane.
        /// </summary>
        private const float SIMDSQRT12 = 0.7071067811865475244008443621048490f;

        public Joint3D()
        {
            this.isActive = true;
            this.debugDrawSize = 0.3f;
        }

        /// <summary>
        /// Re-enabling the component re-enables an existing joint rather than rebuilding it.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();

            if (this.joint != null)
            {
                this.joint.IsEnabled = true;
            }
        }

        /// <summary>
        /// Start Method
        /// </summary>
        protected override void Start()
        {
            base.Start();

            // Subscribed before any joint exists, so scale edits on the owner reach BodyAChanged
            // from Start on.
            this.rigidBody.Transform3D.ScaleChanged += this.OnBodyAChanged;

            // Clears subscriptions left by an earlier resolution before looking the path up again,
            // so a restart does not subscribe twice.
            this.RemoveConnectedEntity();
            this.CreateConnectedEntity();

            // Without a connected entity the build is still attempted, and FillJointDef decides
            // whether a joint can be made.
            if (this.connectedEntity == null)
            {
                this.BaseCreateJoint();
            }
            else
            {
                if (this.connectedEntity.IsAttached)
                {
                    this.BaseCreateJoint();
                }
                else
                {
                    // The connected entity is not attached yet, so the build waits for
                    // ConnectedEntity_AttachableStateChanged.
                    this.connectedEntity.AttachableStateChanged += this.ConnectedEntity_AttachableStateChanged;
                }
            }
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            if (this.joint != null)
            {
                this.joint.IsEnabled = false;
            }
        }

        protected override void OnDetached()
        {
            // The joint is disposed before the connected entity's handlers are removed, and both
            // happen before base.OnDetached runs.
            this.RemoveJoint();
            this.RemoveConnectedEntity();
            base.OnDetached();
        }

        protected virtual void BodyAChanged()
        {
        }

        protected virtual void BodyBChanged()
        {
        }

        /// <summary>
        /// Internal disposable implementation
        /// Disposes the joint.
        /// </summary>
        public virtual void Dispose()
        {
            // Unlike OnDetached, this does not call RemoveConnectedEntity.
            this.transform3D.ScaleChanged -= this.OnBodyAChanged;
            this.RemoveJoint();
        }

        /// <summary>
        /// Stores the value in the given field and, once the component has started, rebuilds the
        /// joint. Before Start, the stored value is simply picked up by the first build.
        /// </summary>
        protected void RefreshJointValue<V>(ref V variable, V newValue)
        {
            variable = newValue;
            if (this.IsStarted)
            {
                this.RefreshJoint();
            }
        }

        /// <summary>
        /// Create joint instace. Derived classes can override this method to create the correct joint type or create priper physic layers info.
        /// </summary>
        /// <param name="jointDef">Joint Def.</param>
        /// <returns>An instance of IJoint3D</returns>
        protected virtual T CreateJoint(K jointDef)
        {
            // By default, the 3D physic manager creates a joint of type T from the filled
            // definition.
            return this.Managers.PhysicManager3D.CreateJoint<T, K>(jointDef);
        }

        private void OnBodyAChanged(object sender, EventArgs e)
        {
            this.BodyAChanged();
        }

        private void OnBodyBChanged(object sender, EventArgs e)
        {
            this.BodyBChanged();
        }

        private void RemoveJoint()
        {
            if (this.joint != null)
            {
                // The break handler is removed before disposal, so the disposed joint no longer
                // reaches OnInternalBroke. The joint field then returns to default(T), which the
                // null checks elsewhere treat as having no joint.
                this.joint.OnBroke -= this.OnInternalBroke;
                this.joint.Dispose();
                this.joint = default(T);
            }
        }

        protected void RefreshJoint()
        {
            // Re-resolves the connected entity first, so FillJointDef sees the current
            // connectedBody, and only then replaces the joint.
            this.RemoveConnectedEntity();
            this.CreateConnectedEntity();

            this.RemoveJoint();
            this.BaseCreateJoint();
        }

        private void BaseCreateJoint()
        {
            // A new K is made for each build, so values from an earlier definition do not carry
            // over. When FillJointDef returns false, no joint is created and InitJoint is skipped.
            var jointDef = new K();
            if (this.FillJointDef(jointDef))
            {
                this.joint = this.CreateJoint(jointDef);
                this.InitJoint();
            }
        }

        /// <summary>
        /// Init joint values. Derived classes should implement this method to activate all the possible exposed values.
        /// </summary>
        protected virtual void InitJoint()
        {
            // Derived overrides call this first and then push their own settings onto the new
            // joint.
            this.joint.DebugDrawSize = this.debugDrawSize;
            if (this.joint != null)
            {
                this.joint.OnBroke += this.OnInternalBroke;
            }
        }

        protected void RemoveConnectedEntity()
        {
            if (this.connectedEntity != null)
            {
                // Unsubscribed in case a build was still waiting for this entity to attach.
                this.connectedEntity.AttachableStateChanged -= this.ConnectedEntity_AttachableStateChanged;
            }

            if (this.connectedBody?.Transform3D != null)
            {
                // Null-conditional because the connected entity may have had no RigidBody3D.
                this.connectedBody.Transform3D.ScaleChanged -= this.OnBodyBChanged;
            }

            this.connectedEntity = null;
            this.connectedBody = null;
        }

        protected void CreateConnectedEntity()
        {
            if (!string.IsNullOrEmpty(this.connectedEntityPath))
            {
                this.connectedEntity = this.Owner.Find(this.connectedEntityPath);
                if (this.connectedEntity != null)
                {
                    this.connectedBody = this.connectedEntity.FindComponent<RigidBody3D>();
                    // Body B's scale changes are watched on the entity's Transform3D, which is
                    // looked up separately from its rigid body.
                    this.connectedEntity.FindComponent<Graphics.Transform3D>().ScaleChanged += this.OnBodyBChanged;
                }
                else
                {
                    // An unresolved path is cleared, so later rebuilds do not look it up again.
                    this.connectedEntityPath = null;
                }
            }
        }

        protected virtual bool FillJointDef(K jointDef)
        {
            // If a body is already set in the definition, for example by an override that fills it
            // before calling this, the check on the matching component is skipped.
            if (jointDef.BodyA == null)
            {
                if (this.rigidBody == null || this.rigidBody.InternalBody == null)
                {
                    return false;
                }
            }

            if (jointDef.BodyB == null)
            {
                if (this.connectedBody == null || this.connectedBody.InternalBody == null)
                {
                    return false;
                }
            }

            // A joint from a body to itself is refused.
            if (this.connectedBody == this.rigidBody)
            {
                return false;
            }

            if (jointDef.BodyA == null)
            {
                // InternalBody is cast with as, so a body of another type leaves BodyA null in the
                // definition.
                jointDef.BodyA = this.rigidBody.InternalBody as IRigidBody3D;
            }

            if (jointDef.BodyB == null)
            {
                jointDef.BodyB = this.connectedBody.InternalBody as IRigidBody3D;
            }

            // Copies the stored settings, so a rebuilt joint starts from the component's current
            // values.
            jointDef.IsActive = this.isActive;
            jointDef.BreakPoint = this.breakpoint;
            jointDef.NeedsJointFeedback = this.needsFeedback;
            jointDef.CollideConnected = this.collideConnected;
            return true;
        }

        private void ConnectedEntity_AttachableStateChanged(object sender, AttachableObjectState e)
        {
            // Builds the joint when the connected entity reports Deactivated, then unsubscribes,
            // so this handler acts once per wait.
            if (e == AttachableObjectState.Deactivated)
            {
                this.BaseCreateJoint();
                this.connectedEntity.AttachableStateChanged -= this.ConnectedEntity_AttachableStateChanged;
            }
        }

        private void OnInternalBroke(object sender, float jointError)
        {
            // Re-raised with this component as sender instead of the engine joint.
            this.OnBroke?.Invoke(this, jointError);
        }

        protected void GetFrameZ(ref Vector3 a, ref Vector3 offset, out Matrix4x4 result)
        {
            // Rows 1 and 2 hold the plane vectors, row 3 holds the normalized axis, and offset
            // becomes the translation. For a = (0,0,2), the rows are (0,-1,0), (1,0,0) and
            // (0,0,1).
            result = Matrix4x4.Identity;
            Vector3 v1, v2;

            Vector3 zAxis = a;
            zAxis.Normalize();
            result.Translation = offset;
            this.GetPlaneVectors(ref zAxis, out v1, out v2);

            result.M11 = v1.X;
            result.M12 = v1.Y;
            result.M13 = v1.Z;

            result.M21 = v2.X;
            result.M22 = v2.Y;
            result.M23 = v2.Z;

            result.M31 = zAxis.X;
            result.M32 = zAxis.Y;
            result.M33 = zAxis.Z;
        }

        /// <summary>
        /// Builds a frame whose first row is the normalized axis. The plane vectors follow in order so
        /// the rows keep one handedness; a = (1,0,0) gives rows (1,0,0), (0,1,0), (0,0,1).
        /// </summary>
        protected void GetFrameX(ref Vector3 a, ref Vector3 offset, out Matrix4x4 result)
        {
            result = Matrix4x4.Identity;
            var xAxis = a;
            xAxis.Normalize();

            result.Translation = offset;

            Vector3 v1, v2;
            this.GetPlaneVectors(ref xAxis, out v1, out v2);

            result.M11 = xAxis.X;
            result.M12 = xAxis.Y;
            result.M13 = xAxis.Z;

            result.M21 = v1.X;
            result.M22 = v1.Y;
            result.M23 = v1.Z;

            result.M31 = v2.X;
            result.M32 = v2.Y;
            result.M33 = v2.Z;
        }

        /// <summary>
        /// For a unit n, p is a unit vector perpendicular to n and q is the cross product n × p, so
        /// the three are mutually orthogonal. The branch keeps the square root's argument at least
        /// 1/2. When |n.Z| exceeds 1/√2, p is built from Y and Z, where ny² + nz² &gt; 1/2;
        /// otherwise nx² + ny² = 1 − nz² ≥ 1/2. For n = (1,0,0), the else branch gives p = (0,1,0)
        /// and q = (0,0,1).
        /// </summary>
        private void GetPlaneVectors(ref Vector3 n, out Vector3 p, out Vector3 q)
        {
            float a;
            float k;
            if (Math.Abs(n.Z) > SIMDSQRT12)
            {
                a = n.Y * n.Y + n.Z * n.Z;
                k = 1.0f / (float)Math.Sqrt(a);
                p.X = 0;
                p.Y = -n.Z * k;
                p.Z = n.Y * k;
                // q.X = ny·ny·k + nz·nz·k, which simplifies to a·k.
                q.X = a * k;
                q.Y = -n.X * p.Z;
                q.Z = n.X * p.Y;
            }
            else
            {
                float b;
                b = n.X * n.X + n.Y * n.Y;
                k = 1.0f / (float)Math.Sqrt(b);
                p.X = -n.Y * k;
                p.Y = n.X * k;
                p.Z = 0;
                q.X = -n.Z * p.Y;
                q.Y = n.Z * p.X;
                q.Z = b * k;
            }
        }
    }
}
