using System;
using System.Collections.Generic;
using Evergine.Common.Attributes;
using Evergine.Common.Attributes.Converters;
using Evergine.Common.Helpers;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// A class to represent physic body 3D.
    /// </summary>
    public abstract class PhysicBody3D : Behavior
    {
        /// <summary>
        /// The transform
        /// </summary>
        [BindComponent(source: BindComponentSource.Owner)]
        public Transform3D Transform3D;

        /// <summary>
        /// Injected at scene level. It is used for activation and tests, while the attach paths use
        /// Managers.PhysicManager3D. The manager is a backend's subclass, so derived types bind.
        /// </summary>
        [BindSceneManager(isExactType: false)]
        protected PhysicManager3D PhysicManager3D;

        /// <summary>
        /// Colliders attached to this body. Their shapes are added to and removed from InternalBody
        /// alongside this list.
        /// </summary>
        protected List<Collider3D> colliderList;

        /// <summary>
        /// The OnBeginCollision delegate.
        /// </summary>
        public event EventHandler<CollisionInfo3D> BeginCollision;

        /// <summary>
        /// The OnEndCollision delegate.
        /// </summary>
        public event EventHandler<CollisionInfo3D> EndCollision;

        /// <summary>
        /// The OnUpdateCollision delegate.
        /// </summary>
        public event EventHandler<CollisionInfo3D> UpdateCollision;

        /// <summary>
        /// Gets a value indicating whether collision events are registered.
        /// </summary>
        public bool ProcessCollision => this.BeginCollision != null || this.EndCollision != null || this.UpdateCollision != null;

        /// <summary>
        /// Gets the readonly list of colliders
        /// </summary>
        public IReadOnlyList<Collider3D> ColliderList => this.colliderList.AsReadOnly();

        /// <summary>
        /// Gets the internal physic body.
        /// </summary>
        public abstract IPhysicBody3D InternalBody { get; }

        /// <summary>
        /// This holds configuration before the body exists. It is used to create the body and still
        /// answers reads while InternalBody is null.
        /// </summary>
        protected abstract PhysicBodyDef3D BodyDef { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this body raise contact events but never
        /// generates a collision response.
        /// </summary>
        [RenderProperty(Tooltip = "This body raise contact events but never generates a collision response")]
        public bool IsSensor
        {
            get
            {
                // Every property here follows one rule: read from the live body when it exists,
                // otherwise from the definition. Setters always update the definition too, so a
                // recreated body keeps the value.
                if (this.InternalBody != null)
                {
                    return this.InternalBody.IsSensor;
                }
                else
                {
                    return this.BodyDef.IsSensor;
                }
            }

            set
            {
                this.BodyDef.IsSensor = value;
                if (this.InternalBody != null)
                {
                    this.InternalBody.IsSensor = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets friction coefficient, usually in the range [0,1].
        /// </summary>
        [RenderProperty(Tooltip = "Friction coefficient, usually in the range [0,1]")]
        public float Friction
        {
            get
            {
                if (this.InternalBody != null)
                {
                    return this.InternalBody.Friction;
                }
                else
                {
                    return this.BodyDef.Friction;
                }
            }

            set
            {
                this.BodyDef.Friction = value;
                if (this.InternalBody != null)
                {
                    this.InternalBody.Friction = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets restitution coefficient.
        /// </summary>
        public float Restitution
        {
            get
            {
                if (this.InternalBody != null)
                {
                    return this.InternalBody.Restitution;
                }
                else
                {
                    return this.BodyDef.Restitution;
                }
            }

            set
            {
                this.BodyDef.Restitution = value;
                if (this.InternalBody != null)
                {
                    this.InternalBody.Restitution = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets rolling friction coefficient, usually in the range [0,1].
        /// </summary>
        [RenderProperty(Tooltip = "rolling friction coefficient, usually in the range [0,1]")]
        public float RollingFriction
        {
            get
            {
                if (this.InternalBody != null)
                {
                    return this.InternalBody.RollingFriction;
                }
                else
                {
                    return this.BodyDef.RollingFriction;
                }
            }

            set
            {
                this.BodyDef.RollingFriction = value;
                if (this.InternalBody != null)
                {
                    this.InternalBody.RollingFriction = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets CCD motion clamping activates for convex objects that exceed a (squared to avoid taking square roots) velocity threshold.
        /// By default this threshold is zero, which means this feature is disabled for rigid bodies.
        /// </summary>
        [RenderProperty(Tooltip = "CCD motion clamping activates for convex objects that exceed a (squared to avoid taking square roots) velocity threshold. By default this threshold is zero, which means this feature is disabled for rigid bodies.")]
        public float CcdMotionThreshold
        {
            get
            {
                if (this.InternalBody != null)
                {
                    return this.InternalBody.CcdMotionThreshold;
                }
                else
                {
                    return this.BodyDef.CcdMotionThreshold;
                }
            }

            set
            {
                this.BodyDef.CcdMotionThreshold = value;
                if (this.InternalBody != null)
                {
                    this.InternalBody.CcdMotionThreshold = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets CCD works on an embedded sphere of radius, make sure this radius is embedded inside
        /// the convex objects, preferably smaller.
        /// </summary>
        [RenderProperty(Tooltip = "CCD works on an embedded sphere of radius, make sure this radius is embedded inside the convex objects, preferably smaller")]
        public float CcdSweptSphereRadius
        {
            get
            {
                if (this.InternalBody != null)
                {
                    return this.InternalBody.CcdSweptSphereRadius;
                }
                else
                {
                    return this.BodyDef.CcdSweptSphereRadius;
                }
            }

            set
            {
                this.BodyDef.CcdSweptSphereRadius = value;
                if (this.InternalBody != null)
                {
                    this.InternalBody.CcdSweptSphereRadius = value;
                }
            }
        }

        /// <summary>
        /// The physic body collision category.
        /// </summary>
        public CollisionCategory3D CollisionCategories
        {
            get
            {
                if (this.InternalBody != null)
                {
                    return this.InternalBody.CollisionCategories;
                }
                else
                {
                    return this.BodyDef.CollisionCategories;
                }
            }

            set
            {
                // The live body is written before the definition here. The final state matches the
                // other setters.
                if (this.InternalBody != null)
                {
                    this.InternalBody.CollisionCategories = value;
                }

                this.BodyDef.CollisionCategories = value;
            }
        }

        /// <summary>
        /// Gets or sets an arbitrary collision group mask.
        /// </summary>
        /// <value>
        /// The CollideWithGroups mask.
        /// </value>
        public CollisionCategory3D MaskBits
        {
            get
            {
                if (this.InternalBody != null)
                {
                    return this.InternalBody.MaskBits;
                }
                else
                {
                    return this.BodyDef.MaskBits;
                }
            }

            set
            {
                if (this.InternalBody != null)
                {
                    this.InternalBody.MaskBits = value;
                }

                this.BodyDef.MaskBits = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PhysicBody3D"/> class.
        /// </summary>
        public PhysicBody3D()
            : base(FamilyType.PhysicsBehavior)
        {
            this.colliderList = new List<Collider3D>();
        }

        /// <summary>
        /// Transform a point from world space to local space
        /// </summary>
        /// <param name="worldPosition">Point in world space</param>
        /// <returns>Point in local space</returns>
        public Vector3 WorldToLocalPosition(Vector3 worldPosition)
        {
            Vector3 localPosition;
            this.WorldToLocalPosition(ref worldPosition, out localPosition);
            return localPosition;
        }

        /// <summary>
        /// Transform a point from world space to local space
        /// </summary>
        /// <param name="worldPosition">Point in world space</param>
        /// <param name="localPosition">point local space</param>
        public void WorldToLocalPosition(ref Vector3 worldPosition, out Vector3 localPosition)
        {
            // The inverse body transform does not remove scale applied through Transform3D, so the
            // result is divided by Scale afterwards. For example, a point 4 units along x on a
            // body scaled by 2 maps to local x of 2.
            Matrix4x4 localInverse = Matrix4x4.Invert(this.InternalBody.Transform);
            Vector3.Transform(ref worldPosition, ref localInverse, out localPosition);
            localPosition /= this.Transform3D.Scale;
        }

        /// <summary>
        /// Checks collisions between this body and other objects.
        /// </summary>
        /// <param name="resultsOutput">Controls access to the output collision reports location.</param>
        /// <returns>The number of results in resultsOutput.</returns>
        public int ContactTest(ICollection<ContactPoint3D> resultsOutput)
        {
            // An unattached body or a body not yet created yields 0 results rather than throwing.
            if (this.Owner == null || this.InternalBody == null)
            {
                return 0;
            }

            return this.PhysicManager3D.ContactTest(this.InternalBody, resultsOutput);
        }

        /// <summary>
        /// Checks collisions between this body and other body.
        /// </summary>
        /// <param name="otherBody">Other PhysicBody.</param>
        /// <param name="resultsOutput">Controls access to the output collision reports location.</param>
        /// <returns>The number of results in resultsOutput.</returns>
        public int ContactPairTest(PhysicBody3D otherBody, ICollection<ContactPoint3D> resultsOutput)
        {
            return this.ContactPairTest(null, otherBody, null, resultsOutput);
        }

        /// <summary>
        /// Reset Transform when use CCD.
        /// </summary>
        /// <param name="position">new body position.</param>
        /// <param name="orientation">new body orientation.</param>
        /// <param name="scale">new body scale.</param>
        public void ResetTransform(Vector3 position, Quaternion orientation, Vector3 scale)
        {
            this.InternalBody?.SetTransform(position, orientation, scale);
        }

        /// <summary>
        /// Checks collisions between this body and a specific pair of Collider3D.
        /// </summary>
        /// <param name="collider">Collider for this body</param>
        /// <param name="otherBody">Other PhysicBody.</param>
        /// <param name="otherBodyCollider">Collider for other body</param>
        /// <param name="resultsOutput">Controls access to the output collision reports location.</param>
        /// <returns>The number of results in resultsOutput.</returns>
        public int ContactPairTest(Collider3D collider, PhysicBody3D otherBody, Collider3D otherBodyCollider, ICollection<ContactPoint3D> resultsOutput)
        {
            if (this.Owner == null || this.InternalBody == null || otherBody == null || otherBody.InternalBody == null)
            {
                return 0;
            }

            // A null collider is passed as a null shape, which tests the whole body.
            return this.PhysicManager3D.ContactPairTest(this.InternalBody, otherBody.InternalBody, collider?.InternalColliderShape, otherBodyCollider?.InternalColliderShape, resultsOutput);
        }

        /// <summary>
        /// Perform a single point test in the world and return true if inside.
        /// </summary>
        /// <param name="position">Point to test in world space.</param>
        /// <returns>true if inside the physic body.</returns>
        public bool PointTest(Vector3 position)
        {
            if (this.Owner == null || this.InternalBody == null)
            {
                return false;
            }

            return this.PhysicManager3D.PointTest(this.InternalBody, ref position);
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            // The body must exist, created in OnAttached, before activation registers it.
            this.PhysicManager3D.AddPhysicBody(this.InternalBody);
        }

        protected override void OnDeactivated()
        {
            this.PhysicManager3D.RemovePhysicBody(this.InternalBody);

            base.OnDeactivated();
        }

        /// <inheritdoc/>
        protected override bool OnAttached()
        {
            base.OnAttached();

            // Init event handlers
            this.Transform3D.TransformChanged += this.OnTransformChanged;

            // Set transform
            this.BodyDef.Position = this.Transform3D.Position;
            this.BodyDef.Orientation = this.Transform3D.Orientation;

            return true;
        }

        /// <inheritdoc/>
        protected override void OnDetached()
        {
            // Unregister event handlers
            this.Transform3D.TransformChanged -= this.OnTransformChanged;

            foreach (var collider in this.colliderList)
            {
                // null collider body
                collider.RefreshRigidBody();
            }

            this.colliderList.Clear();

            // Remove Rigid Body from scene
            this.RemovePhysicBody();

            base.OnDetached();
        }

        /// <summary>
        /// On Transform changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        protected void OnTransformChanged(object sender, EventArgs e)
        {
            if (this.InternalBody != null)
            {
                this.InternalBody.SetTransform(this.Transform3D.Position, this.Transform3D.Orientation, this.Transform3D.Scale);
            }
            else
            {
                // set body position
                this.BodyDef.Position = this.Transform3D.Position;
                this.BodyDef.Orientation = this.Transform3D.Orientation;
            }
        }

        /// <inheritdoc/>
        protected override void Update(TimeSpan gameTime)
        {
        }

        private void RemovePhysicBody()
        {
            if (this.Transform3D != null)
            {
                this.Transform3D.TransformChanged -= this.OnTransformChanged;
            }

            if (this.InternalBody != null && this.Owner != null)
            {
                this.PhysicManager3D.RemovePhysicBody(this.InternalBody);
            }
        }

        internal void AddCollider(Collider3D collider)
        {
            this.colliderList.Add(collider);
            // This requires InternalBody to exist, so colliders can only be added after
            // attachment.
            this.InternalBody.AddColliderShape(collider.InternalColliderShape);
        }

        internal void RemoveCollider(Collider3D collider)
        {
            // The shape is removed only if the collider was in the list, so a repeated remove does
            // nothing.
            if (this.colliderList.Remove(collider))
            {
                this.InternalBody.RemoveColliderShape(collider.InternalColliderShape);
            }
        }

        /// <summary>
        /// Called when [collision began].
        /// </summary>
        /// <param name="collisionInfo">The collision info.</param>
        internal void FireBeginCollision(CollisionInfo3D collisionInfo)
        {
            this.BeginCollision?.Invoke(this, collisionInfo);
        }

        /// <summary>
        /// Called when [collision updated].
        /// </summary>
        /// <param name="collisionInfo">The collision info.</param>
        internal void FireUpdateCollision(CollisionInfo3D collisionInfo)
        {
            this.UpdateCollision?.Invoke(this, collisionInfo);
        }

        /// <summary>
        /// Called when [collision ended].
        /// </summary>
        /// <param name="collisionInfo">The collision info.</param>
        internal void FireEndCollision(CollisionInfo3D collisionInfo)
        {
            this.EndCollision?.Invoke(this, collisionInfo);
        }
    }

    /// <summary>
    /// A class to represent a 3D physic body.
    /// </summary>
    public abstract class PhysicBody3D<T, K> : PhysicBody3D
        where T : IPhysicBody3D
        where K : PhysicBodyDef3D<T>, new()
    {
        /// <summary>
        /// The physic body.
        /// </summary>
        protected T physicBody;

        /// <summary>
        /// The body definition.
        /// </summary>
        protected K bodyDefinition;

        /// <summary>
        /// Gets the internal physic body.
        /// </summary>
        public override IPhysicBody3D InternalBody => this.physicBody;

        protected override PhysicBodyDef3D BodyDef => this.bodyDefinition;

        public PhysicBody3D()
            : base()
        {
            this.bodyDefinition = new K();
            this.bodyDefinition.BodyComponent = this;
        }

        /// <inheritdoc/>
        protected override bool OnAttached()
        {
            bool result = base.OnAttached();

            // Create physic body
            this.physicBody = this.Managers.PhysicManager3D.CreatePhysicBody<T, K>(this.bodyDefinition);

            return result;
        }

        /// <inheritdoc/>
        protected override void OnDetached()
        {
            // Base detach removes the body from the manager before it is disposed, and the field
            // is reset so the getters fall back to the definition.
            base.OnDetached();

            this.physicBody?.Dispose();
            this.physicBody = default(T);
        }
    }
}
