/*
 * Physics collider components that attach a collision shape from the physics backend to the
 * nearest PhysicBody3D, found on the owning entity or on one of its ancestors. Collider3D creates
 * the shape in Start through CreateColliderShape3D and adds it to the body. It then keeps the
 * shape's offset matrix and local scaling current by listening to the transforms between the
 * collider and the body, and to its own scale. Collider3D<T> stores the typed shape and copies the
 * margin and a back-reference into it. The box, capsule, cone, cylinder and sphere subclasses size
 * their shape from their fields, multiplied by the owner model's bounding box when one is bound,
 * while MeshCollider3D builds one shape per model mesh, optionally on a worker thread, and places
 * each one by its bone. Detaching removes the shape held in InternalColliderShape from the body
 * and disposes it.
 */
using Evergine.Common.Attributes;
using Evergine.Components.Graphics3D;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Evergine.Framework.Physics3D;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Base for the colliders: it holds the shape through the abstract InternalColliderShape, finds
    /// the owning body, and turns the entity pose plus Offset into OffsetTransform relative to that
    /// body. Subclasses supply CreateColliderShape3D and RefreshShapeDimensions.
    /// </summary>
    public abstract class Collider3D : Component
    {
        /// <summary>
        /// Nearest PhysicBody3D on the owner or an ancestor, set by RefreshRigidBody; null when
        /// none is found on an attached entity.
        /// </summary>
        protected PhysicBody3D physicBody;
        /// <summary>
        /// Transforms of the entities walked from the owner up to, but not including, the body's
        /// entity; their LocalTransformChanged events trigger RefreshHierarchyTransform. Emptied
        /// whenever events are unregistered or no body is found.
        /// </summary>
        private List<Transform3D> cachedTransforms;
        [BindComponent(isExactType: true, isRequired: true, source: BindComponentSource.Owner)]
        public Transform3D Transform3D;

        /// <summary>
        /// Transform of the found body; when it is the collider's own Transform3D, or null, offsets
        /// are computed in the entity's own frame rather than relative to an ancestor.
        /// </summary>
        protected Transform3D usedTransform;

        /// <summary>
        /// Optional model on the owner; when it has a bounding box, shape sizes are multiplied by
        /// its extents and offsets are shifted to its center.
        /// </summary>
        [BindComponent(isExactType: false, source: BindComponentSource.Owner, isRequired: false)]
        protected BaseModel ownerModel;

        /// <summary>
        /// Collision margin copied into each new shape; starts at 0.04.
        /// </summary>
        protected float margin;

        protected Vector3 offset;

        /// <summary>
        /// Backing store for OffsetTransform, the shape's pose in the body's frame.
        /// </summary>
        private Matrix4x4 hierarchyTransform;

        public Collider3D()
        {
            this.cachedTransforms = new List<Transform3D>();
            this.hierarchyTransform = Matrix4x4.Identity;
            this.margin = 0.04f;
        }

        public abstract IColliderShape3D InternalColliderShape { get; protected set; }

        public PhysicBody3D PhysicBody => this.physicBody;
        /// <summary>
        /// Negative values are clamped to 0, so -1 stores 0; the live shape, if any, gets the new
        /// margin at once.
        /// </summary>
        [Evergine.Common.Attributes.RenderPropertyAsFInput(MinLimit = 0)]
        public float Margin
        {
            get
            {
                return this.margin;
            }

            set
            {
                this.margin = Math.Max(0, value);
                if (this.InternalColliderShape != null)
                {
                    this.InternalColliderShape.Margin = this.margin;
                }
            }
        }

        /// <summary>
        /// The offset matrix is recomputed only while attached; before that,
        /// BaseCreateColliderShape applies the value when it reassigns Offset during Start.
        /// </summary>
        public Vector3 Offset
        {
            get
            {
                return this.offset;
            }

            set
            {
                this.offset = value;
                if (this.IsAttached)
                {
                    this.RefreshHierarchyTransform();
                }
            }
        }

        /// <summary>
        /// Offset plus the model bounding box center, e.g. offset (0,1,0) with box center (0,0.5,0)
        /// gives (0,1.5,0); equals Offset when no box is available.
        /// </summary>
        public Vector3 EffectiveOffset
        {
            get
            {
                if (this.ownerModel?.BoundingBox != null)
                {
                    return this.offset + this.ownerModel.BoundingBox.Value.Center;
                }

                return this.offset;
            }
        }

        public Matrix4x4 OffsetTransform
        {
            get
            {
                return this.hierarchyTransform;
            }

            // Also pushes the matrix into the live shape, so subclasses assign through this setter
            // rather than the field.
            protected set
            {
                this.hierarchyTransform = value;
                if (this.InternalColliderShape != null)
                {
                    this.InternalColliderShape.OffsetTransform = value;
                }
            }
        }

        /// <summary>
        /// Raised by RaiseShapeChanged at the end of each RefreshShapeDimensions, with null event
        /// args.
        /// </summary>
        public event EventHandler OnShapeChanged;

        /// <summary>
        /// Returns false until the collider is on an entity and its shape exists; otherwise the
        /// physics manager tests the point against the shape.
        /// </summary>
        public bool PointTest(Vector3 position)
        {
            if (this.Owner == null || this.InternalColliderShape == null)
            {
                return false;
            }

            return this.Managers.PhysicManager3D.PointTest(this.InternalColliderShape, ref position);
        }

        /// <summary>
        /// Subscribes to model refreshes so the shape size follows the model's bounding box; the
        /// matching unsubscribe is in DestroyCollider.
        /// </summary>
        protected override bool OnAttached()
        {
            if (this.ownerModel != null)
            {
                this.ownerModel.Refreshed += this.OnModelRefreshed;
            }

            return base.OnAttached();
        }

        protected override void Start()
        {
            base.Start();
            this.BaseCreateColliderShape();
        }

        protected override void OnDetached()
        {
            this.DestroyCollider();
            base.OnDetached();
        }

        /// <summary>
        /// The shape is taken out of the body before it is disposed, and the field is then nulled
        /// so later refreshes and point tests skip it.
        /// </summary>
        private void DestroyCollider()
        {
            if (this.ownerModel != null)
            {
                this.ownerModel.Refreshed -= this.OnModelRefreshed;
            }

            this.RemoveCollider();

            this.InternalColliderShape?.Dispose();

            this.InternalColliderShape = null;
        }

        /// <summary>
        /// The start pose is OffsetTransform followed by the entity's position and orientation
        /// without scale, because scale reaches the shape through its LocalScaling. The end pose
        /// keeps that orientation and moves by direction times maxDistance; direction is not
        /// normalized, so (0,0,2) with maxDistance 5 moves 10 units.
        /// </summary>
        public HitResult3D SweepTest(Vector3 direction, float maxDistance, CollisionCategory3D filterMask = CollisionCategory3D.All)
        {
            Matrix4x4 bodyWorld = Matrix4x4.CreateFromTRS(this.Transform3D.Position, this.Transform3D.Orientation, Vector3.One);
            Matrix4x4 from = this.OffsetTransform * bodyWorld;
            Matrix4x4 to = from;
            to.Translation = from.Translation + (direction * maxDistance);

            return this.Managers.PhysicManager3D.ConvexSweepTest(this.InternalColliderShape, ref from, ref to, filterMask);
        }

        /// <summary>
        /// Uses the same start and end poses as SweepTest, but adds every hit to resultsOutput
        /// instead of returning one result.
        /// </summary>
        public void SweepTestAll(Vector3 direction, float maxDistance, ICollection<HitResult3D> resultsOutput, CollisionCategory3D filterMask = CollisionCategory3D.All)
        {
            Matrix4x4 bodyWorld = Matrix4x4.CreateFromTRS(this.Transform3D.Position, this.Transform3D.Orientation, Vector3.One);
            Matrix4x4 from = this.OffsetTransform * bodyWorld;
            Matrix4x4 to = from;
            to.Translation = from.Translation + (direction * maxDistance);
            this.Managers.PhysicManager3D.ConvexSweepTestAll(this.InternalColliderShape, ref from, ref to, resultsOutput, filterMask);
        }

        /// <summary>
        /// RefreshRigidBody runs first so the body, usedTransform and the event hooks exist before
        /// the offset is computed. The shape is then created and added to the body. Scaling and
        /// dimensions come last, because CreateColliderShape3D_T writes the raw field values.
        /// </summary>
        protected virtual void BaseCreateColliderShape()
        {
            this.RefreshRigidBody();
            this.InternalColliderShape = this.CreateColliderShape3D();
            if (this.InternalColliderShape != null)
            {
                if (this.physicBody != null && this.physicBody.InternalBody != null)
                {
                    this.AddShapeToRigidBody();
                }

                // Self-assignment runs the Offset setter, which recomputes OffsetTransform and
                // pushes it into the shape while attached.
                this.Offset = this.offset;
                this.InternalColliderShape.LocalScaling = this.Transform3D.Scale;
                this.RefreshShapeDimensions();
            }
        }

        /// <summary>
        /// Callers check that the body and its internal body exist; MeshCollider3D overrides this
        /// to add each per-mesh shape.
        /// </summary>
        protected virtual void AddShapeToRigidBody()
        {
            this.physicBody.InternalBody.AddColliderShape(this.InternalColliderShape);
        }

        /// <summary>
        /// Drops any previous body link, removing the shape from that body and nulling
        /// InternalColliderShape. It then walks up from the owner until an entity has a
        /// PhysicBody3D or an unattached entity is reached. With a body, usedTransform becomes the
        /// body's transform and events are registered; without one, the cache is emptied.
        /// </summary>
        internal void RefreshRigidBody()
        {
            // Written to the field, not the property, so the old shape's offset is left untouched
            // here.
            this.hierarchyTransform = Matrix4x4.Identity;
            if (this.physicBody != null)
            {
                this.UnregisterEvents();
                if (this.physicBody.InternalBody != null)
                {
                    this.physicBody.InternalBody.RemoveColliderShape(this.InternalColliderShape);
                }

                this.InternalColliderShape = null;
                this.physicBody = null;
            }

            Entity current = this.Owner;
            while (current != null && this.physicBody == null)
            {
                // The walk stops at the first unattached entity, so a detached ancestor hides any
                // body above it.
                if (!current.IsAttached)
                {
                    break;
                }

                this.physicBody = current.FindComponent<PhysicBody3D>(false);
                Transform3D transform = current.FindComponent<Transform3D>();
                // The body's own entity is not cached; only the transforms between the collider
                // and the body feed the relative offset.
                if (transform != null && this.physicBody == null)
                {
                    this.cachedTransforms.Add(transform);
                }

                current = current.Parent;
            }

            if (this.physicBody != null)
            {
                this.usedTransform = this.physicBody.Transform3D;
                this.RegisterEvents();
            }
            else
            {
                this.cachedTransforms.Clear();
            }

            // Re-adds a shape that survived the reset above, which happens only when no body was
            // linked before.
            if (this.InternalColliderShape != null && this.physicBody != null && this.physicBody.InternalBody != null)
            {
                this.AddShapeToRigidBody();
            }
        }

        /// <summary>
        /// Removes the shape from the body and unhooks the transform events, but leaves physicBody
        /// and the shape object in place.
        /// </summary>
        protected void RemoveCollider()
        {
            if (this.physicBody != null && this.physicBody.InternalBody != null)
            {
                this.physicBody.InternalBody.RemoveColliderShape(this.InternalColliderShape);
            }

            this.UnregisterEvents();
        }

        /// <summary>
        /// Each handler is removed before it is added, so repeated calls never subscribe twice.
        /// </summary>
        private void RegisterEvents()
        {
            if (this.physicBody == null)
            {
                return;
            }

            for (int i = 0; i < this.cachedTransforms.Count; i++)
            {
                Transform3D transform = this.cachedTransforms[i];
                transform.LocalTransformChanged -= this.OnLocalTransformChanged;
                transform.LocalTransformChanged += this.OnLocalTransformChanged;
            }

            this.Transform3D.ScaleChanged -= this.OnScaleChanged;
            this.Transform3D.ScaleChanged += this.OnScaleChanged;
        }

        /// <summary>
        /// Also empties cachedTransforms, so RefreshRigidBody has to repopulate it before
        /// RegisterEvents has anything to hook.
        /// </summary>
        private void UnregisterEvents()
        {
            for (int i = 0; i < this.cachedTransforms.Count; i++)
            {
                this.cachedTransforms[i].LocalTransformChanged -= this.OnLocalTransformChanged;
            }

            this.cachedTransforms.Clear();

            if (this.Transform3D != null)
            {
                this.Transform3D.ScaleChanged -= this.OnScaleChanged;
            }
        }

        private void OnRigidBodyDeleted(object sender, EventArgs e)
        {
            if (!this.Owner.IsAttached)
            {
                return;
            }

            this.BaseCreateColliderShape();
        }

        /// <summary>
        /// Acts only when the scale really differs from the shape's LocalScaling. The offset matrix
        /// is rebuilt too, because same-frame offsets are multiplied by the entity scale.
        /// </summary>
        protected virtual void OnScaleChanged(object sender, EventArgs e)
        {
            if (this.InternalColliderShape != null &&
                this.InternalColliderShape.LocalScaling != this.Transform3D.Scale)
            {
                this.InternalColliderShape.LocalScaling = this.Transform3D.Scale;
                this.RefreshHierarchyTransform();
            }
        }

        /// <summary>
        /// Raised by any cached transform between the collider and the body; the relative pose is
        /// recomputed.
        /// </summary>
        private void OnLocalTransformChanged(object sender, EventArgs e)
        {
            this.RefreshHierarchyTransform();
        }

        /// <summary>
        /// Default with no extra rotation; subclasses with OrientationOffset override it to pass
        /// their rotation.
        /// </summary>
        protected virtual void RefreshHierarchyTransform()
        {
            this.OffsetTransform = this.RefreshOffsetTransform(this.offset, Quaternion.Identity);
        }

        protected void RaiseShapeChanged()
        {
            this.OnShapeChanged?.Invoke(this, null);
        }

        protected Matrix4x4 RefreshOffsetTransform(Vector3 initialOffset)
        {
            Matrix4x4 result = Matrix4x4.Identity;

            bool hasOffset = initialOffset != Vector3.Zero;

            if (this.usedTransform == null || this.Transform3D == this.usedTransform)
            {
                // Uses same transform
                if (hasOffset)
                {
                    result = Matrix4x4.CreateTranslation(this.offset * this.Transform3D.Scale);
                }
                else
                {
                    result = Matrix4x4.Identity;
                }
            }
            else
            {
                // Uses relative transform
                Quaternion currentOrientationInverse = Quaternion.Inverse(this.usedTransform.Orientation);

                Quaternion relativeOrientation = Quaternion.Inverse(this.usedTransform.Orientation) * this.Transform3D.Orientation;

                Vector3 relativeOffset;
                if (!hasOffset)
                {
                    relativeOffset = this.Transform3D.Position - this.usedTransform.Position;
                }
                else
                {
                    relativeOffset = Vector3.Transform(this.offset, this.Transform3D.WorldTransform) - this.usedTransform.Position;
                }

                if (relativeOffset != Vector3.Zero)
                {
                    relativeOffset = Vector3.Transform(relativeOffset, currentOrientationInverse);
                    result = Matrix4x4.CreateFromTRS(relativeOffset, relativeOrientation, Vector3.One);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the shape's pose in the body's frame. With centerBBox, the model's bounding box
        /// center is added to the offset first. If the collider shares the body's transform, or no
        /// body was found, the result is the offset scaled by the entity scale plus
        /// initialOrientation: offset (1,0,0) at scale (2,2,2) gives a translation of (2,0,0).
        /// Otherwise the pose is computed relative to the ancestor body.
        /// </summary>
        protected Matrix4x4 RefreshOffsetTransform(Vector3 initialOffset, Quaternion initialOrientation, bool centerBBox = true)
        {
            Matrix4x4 result = Matrix4x4.Identity;

            if (centerBBox && this.ownerModel != null && this.ownerModel.BoundingBox != null)
            {
                initialOffset += this.ownerModel.BoundingBox.Value.Center;
            }
            
            bool hasOffset = initialOffset != Vector3.Zero;
            bool hasInitialOrientation = initialOrientation != Quaternion.Identity;

            if (this.usedTransform == null || this.Transform3D == this.usedTransform)
            {
                // Uses same transform
                if (hasOffset)
                {
                    var scaledOffset = initialOffset * this.Transform3D.Scale; 
                    if (hasInitialOrientation)
                    {
                        Matrix4x4.CreateFromTR(ref scaledOffset, ref initialOrientation, out result);
                    }
                    else
                    {
                        Matrix4x4.CreateTranslation(ref scaledOffset, out result);
                    }
                }
                else if (hasInitialOrientation)
                {
                    Matrix4x4.CreateFromQuaternion(ref initialOrientation, out result);
                }
            }
            else
            {
                // Uses relative transform
                Quaternion currentOrientationInverse = Quaternion.Inverse(this.usedTransform.Orientation);

                // Rotation of the collider entity expressed in the body's frame.
                Quaternion relativeOrientation = currentOrientationInverse * this.Transform3D.Orientation;

                Vector3 relativeOffset;
                // Without an offset, the entity origin is used. With one, the offset goes through
                // the entity's full world matrix, so its scale and rotation apply, before the body
                // position is subtracted.
                if (!hasOffset)
                {
                    relativeOffset = this.Transform3D.Position - this.usedTransform.Position;
                }
                else
                {
                    relativeOffset = Vector3.Transform(initialOffset, this.Transform3D.WorldTransform) - this.usedTransform.Position;
                }

                // The world-space difference is rotated into the body's frame: a body at (0,1,0)
                // and a collider entity at (2,1,0), both unrotated and with no offset, give a
                // translation of (2,0,0). initialOrientation is applied after the relative
                // rotation.
                if (relativeOffset != Vector3.Zero || relativeOrientation != Quaternion.Identity)
                {
                    relativeOffset = Vector3.Transform(relativeOffset, currentOrientationInverse);
                    if (hasInitialOrientation)
                    {
                        relativeOrientation *= initialOrientation;
                    }

                    Matrix4x4.CreateFromTR(ref relativeOffset, ref relativeOrientation, out result);
                }
            }

            return result;
        }

        private void OnModelRefreshed(object sender, EventArgs e)
        {
            this.OnModelRefreshed();
        }

        /// <summary>
        /// Runs when the owner model raises Refreshed; by default it only resizes the shape from
        /// the new bounding box, while MeshCollider3D rebuilds its shapes.
        /// </summary>
        protected virtual void OnModelRefreshed()
        {
            this.RefreshShapeDimensions();
        }

        /// <summary>
        /// Returns the new backend shape, or null when none can be built; a null result skips body
        /// registration and sizing in BaseCreateColliderShape.
        /// </summary>
        protected abstract IColliderShape3D CreateColliderShape3D();

        /// <summary>
        /// Applies the current dimensions to the live shape and raises OnShapeChanged.
        /// </summary>
        protected abstract void RefreshShapeDimensions();

        /// <summary>
        /// Lower bound for SphereCollider3D.Radius.
        /// </summary>
        protected static readonly float MinSize = 0.0001f;
    }

    /// <summary>
    /// Collider 3D component base.
    /// </summary>
    /// <typeparam name="T">Collider shape type.</typeparam>
    public abstract class Collider3D<T> : Collider3D
        where T : IColliderShape3D
    {
        /// <summary>
        /// The internal physic collider shape 3d.
        /// </summary>
        protected T physicColliderShape;

        /// <inheritdoc/>
        public override IColliderShape3D InternalColliderShape
        {
            get { return this.physicColliderShape; }
            // The setter casts, so assigning a shape that is not a T throws InvalidCastException;
            // null passes through.
            protected set { this.physicColliderShape = (T)value; }
        }

        /// <summary>
        /// Creates the collider shape 3d.
        /// </summary>
        /// <returns>Collider shape 3d</returns>
        protected abstract T CreateColliderShape3D_T();

        /// <inheritdoc/>
        protected override IColliderShape3D CreateColliderShape3D()
        {
            // Margin and the back-reference to this component are copied into the returned shape.
            T collider = this.CreateColliderShape3D_T();
            if (collider != null)
            {
                collider.Margin = this.margin;
                collider.ColliderComponent = this;
            }

            return collider;
        }
    }

    /// <summary>
    /// Box whose Size is a multiplier of the model bounding box when the owner has one, and an
    /// absolute size otherwise.
    /// </summary>
    [AllowMultipleInstances]
    public class BoxCollider3D : Collider3D<IBoxColliderShape3D>
    {
        private Vector3 size;

        /// <summary>
        /// Extra rotation of the box, applied inside its offset pose.
        /// </summary>
        private Quaternion orientationOffset;

        public BoxCollider3D()
        {
            this.size = Vector3.One;

            this.orientationOffset = Quaternion.Identity;
        }

        public Vector3 Size
        {
            get
            {
                return this.size;
            }

            set
            {
                this.size = value;
                this.RefreshShapeDimensions();
            }
        }

        /// <summary>
        /// Recomputed only while attached; otherwise Start applies it through the
        /// RefreshHierarchyTransform override.
        /// </summary>
        [Evergine.Common.Attributes.DontRenderProperty]
        public Quaternion OrientationOffset
        {
            get
            {
                return this.orientationOffset;
            }

            set
            {
                this.orientationOffset = value;
                if (this.IsAttached)
                {
                    this.RefreshHierarchyTransform();
                }
            }
        }

        /// <summary>
        /// Euler view of OrientationOffset in radians, with X as pitch, Y as yaw and Z as roll; the
        /// editor converter shows degrees.
        /// </summary>
        [Evergine.Common.Attributes.IgnoreEvergine]
        [Evergine.Common.Attributes.RenderProperty(typeof(Evergine.Common.Attributes.Converters.Vector3RadianToDegreeConverter))]
        public Vector3 RotationOffset
        {
            get
            {
                return Quaternion.ToEuler(this.orientationOffset);
            }

            set
            {
                this.OrientationOffset = Quaternion.CreateFromYawPitchRoll(value.Y, value.X, value.Z);
            }
        }

        /// <summary>
        /// Creates the box with the raw Size; RefreshShapeDimensions later applies the bounding box
        /// factor.
        /// </summary>
        protected override IBoxColliderShape3D CreateColliderShape3D_T()
        {
            var boxColliderShape = this.Managers.PhysicManager3D.CreateColliderShape<IBoxColliderShape3D>();
            boxColliderShape.Size = this.size;
            return boxColliderShape;
        }

        /// <summary>
        /// Size times the full bounding box extent: Size (1,1,1) with half extent (0.5,1,2) gives
        /// (1,2,4). Without a box the raw Size is used. OnShapeChanged fires even when no shape
        /// exists yet.
        /// </summary>
        protected override void RefreshShapeDimensions()
        {
            if (this.physicColliderShape != null)
            {
                Vector3 finalSize = this.size;

                if (this.ownerModel != null && this.ownerModel.BoundingBox != null)
                {
                    finalSize *= this.ownerModel.BoundingBox.Value.HalfExtent * 2;
                }

                this.physicColliderShape.Size = finalSize;
            }

            this.RaiseShapeChanged();
        }

        protected override void RefreshHierarchyTransform()
        {
            this.OffsetTransform = this.RefreshOffsetTransform(this.Offset, this.orientationOffset);
        }
    }

    /// <summary>
    /// Radius scales with the wider horizontal extent of the model box and Height with its vertical
    /// extent.
    /// </summary>
    [AllowMultipleInstances]
    public class CapsuleCollider3D : Collider3D<ICapsuleColliderShape3D>
    {
        private float radius;

        private float height;

        private Quaternion orientationOffset;

        public CapsuleCollider3D()
        {
            this.radius = 0.5f;
            this.height = 1.0f;
            this.orientationOffset = Quaternion.Identity;
        }

        public float Radius
        {
            get
            {
                return this.radius;
            }

            set
            {
                this.radius = value;
                this.RefreshShapeDimensions();
            }
        }

        /// <summary>
        /// Unlike Radius, changing Height resizes the shape only while attached.
        /// </summary>
        public float Height
        {
            get
            {
                return this.height;
            }

            set
            {
                this.height = value;
                if (this.IsAttached)
                {
                    this.RefreshShapeDimensions();
                }
            }
        }

        /// <summary>
        /// Recomputed at once; RefreshHierarchyTransform skips the work until the shape exists.
        /// </summary>
        [Evergine.Common.Attributes.DontRenderProperty]
        public Quaternion OrientationOffset
        {
            get
            {
                return this.orientationOffset;
            }

            set
            {
                this.orientationOffset = value;
                this.RefreshHierarchyTransform();
            }
        }

        [Evergine.Common.Attributes.IgnoreEvergine]
        [Evergine.Common.Attributes.RenderProperty(typeof(Evergine.Common.Attributes.Converters.Vector3RadianToDegreeConverter))]
        public Vector3 RotationOffset
        {
            get
            {
                return Quaternion.ToEuler(this.orientationOffset);
            }

            set
            {
                this.OrientationOffset = Quaternion.CreateFromYawPitchRoll(value.Y, value.X, value.Z);
            }
        }

        protected override ICapsuleColliderShape3D CreateColliderShape3D_T()
        {
            ICapsuleColliderShape3D capsule = this.Managers.PhysicManager3D.CreateColliderShape<ICapsuleColliderShape3D>();
            capsule.Radius = this.radius;
            capsule.Height = this.height;

            return capsule;
        }

        /// <summary>
        /// A box of full size (2,4,1) with Radius 0.5 and Height 1 gives radius 0.5*max(2,1)=1 and
        /// height 1*4=4.
        /// </summary>
        protected override void RefreshShapeDimensions()
        {
            if (this.physicColliderShape != null)
            {
                float finalRadius = this.radius;
                float finalHeight = this.height;

                if (this.ownerModel != null && this.ownerModel.BoundingBox != null)
                {
                    var bbox = this.ownerModel.BoundingBox.Value.HalfExtent * 2;
                    finalRadius *= Math.Max(bbox.X, bbox.Z);
                    finalHeight *= bbox.Y;
                }

                this.physicColliderShape.Radius = finalRadius;
                this.physicColliderShape.Height = finalHeight;
            }

            this.RaiseShapeChanged();
        }

        /// <summary>
        /// Skips the work before the shape exists, since OffsetTransform would then update only the
        /// field.
        /// </summary>
        protected override void RefreshHierarchyTransform()
        {
            if (this.physicColliderShape != null)
            {
                this.OffsetTransform = this.RefreshOffsetTransform(this.Offset, this.orientationOffset);
            }
        }
    }

    /// <summary>
    /// Cone whose sizing follows the same rule as CapsuleCollider3D: radius by the larger of the X
    /// and Z extents, height by the Y extent.
    /// </summary>
    [AllowMultipleInstances]
    public class ConeCollider3D : Collider3D<IConeColliderShape3D>
    {
        private float radius;

        private float height;

        private Quaternion orientationOffset;

        public ConeCollider3D()        {

            this.radius = 0.5f;
            this.height = 1.0f;
            this.orientationOffset = Quaternion.Identity;
        }

        public float Radius
        {
            get
            {
                return this.radius;
            }

            set
            {
                this.radius = value;
                this.RefreshShapeDimensions();
            }
        }

        public float Height
        {
            get
            {
                return this.height;
            }

            set
            {
                this.height = value;
                this.RefreshShapeDimensions();
            }
        }

        [Evergine.Common.Attributes.DontRenderProperty]
        public Quaternion OrientationOffset
        {
            get
            {
                return this.orientationOffset;
            }

            // Recomputed at once, attached or not.
            set
            {
                this.orientationOffset = value;
                this.RefreshHierarchyTransform();
            }
        }

        [Evergine.Common.Attributes.IgnoreEvergine]
        [Evergine.Common.Attributes.RenderProperty(typeof(Evergine.Common.Attributes.Converters.Vector3RadianToDegreeConverter))]
        public Vector3 RotationOffset
        {
            get
            {
                return Quaternion.ToEuler(this.orientationOffset);
            }

            set
            {
                this.OrientationOffset = Quaternion.CreateFromYawPitchRoll(value.Y, value.X, value.Z);
            }
        }

        protected override IConeColliderShape3D CreateColliderShape3D_T()
        {
            IConeColliderShape3D cone = this.Managers.PhysicManager3D.CreateColliderShape<IConeColliderShape3D>();
            cone.Radius = this.radius;
            cone.Height = this.height;

            return cone;
        }

        /// <summary>
        /// Same scaling as CapsuleCollider3D.RefreshShapeDimensions.
        /// </summary>
        protected override void RefreshShapeDimensions()
        {
            if (this.physicColliderShape != null)
            {
                float finalRadius = this.radius;
                float finalHeight = this.height;

                if (this.ownerModel != null && this.ownerModel.BoundingBox != null)
                {
                    var bbox = this.ownerModel.BoundingBox.Value.HalfExtent * 2;
                    finalRadius *= Math.Max(bbox.X, bbox.Z);
                    finalHeight *= bbox.Y;
                }

                this.physicColliderShape.Radius = finalRadius;
                this.physicColliderShape.Height = finalHeight;
            }

            this.RaiseShapeChanged();
        }

        protected override void RefreshHierarchyTransform()
        {
            this.OffsetTransform = this.RefreshOffsetTransform(this.Offset, this.orientationOffset);
        }
    }

    /// <summary>
    /// Cylinder using the cone's radius and height scaling.
    /// </summary>
    [AllowMultipleInstances]
    public class CylinderCollider3D : Collider3D<ICylinderColliderShape3D>
    {
        private float radius;

        private float height;

        private Quaternion orientationOffset;

        public CylinderCollider3D()
        {

            this.radius = 0.5f;
            this.height = 1.0f;
            this.orientationOffset = Quaternion.Identity;
        }

        public float Radius
        {
            get
            {
                return this.radius;
            }

            set
            {
                this.radius = value;
                this.RefreshShapeDimensions();
            }
        }

        public float Height
        {
            get
            {
                return this.height;
            }

            set
            {
                this.height = value;
                this.RefreshShapeDimensions();
            }
        }

        [Evergine.Common.Attributes.DontRenderProperty]
        public Quaternion OrientationOffset
        {
            get
            {
                return this.orientationOffset;
            }

            set
            {
                this.orientationOffset = value;
                this.RefreshHierarchyTransform();
            }
        }

        [Evergine.Common.Attributes.IgnoreEvergine]
        [Evergine.Common.Attributes.RenderProperty(typeof(Evergine.Common.Attributes.Converters.Vector3RadianToDegreeConverter))]
        public Vector3 RotationOffset
        {
            get
            {
                return Quaternion.ToEuler(this.orientationOffset);
            }

            set
            {
                this.OrientationOffset = Quaternion.CreateFromYawPitchRoll(value.Y, value.X, value.Z);
            }
        }

        protected override ICylinderColliderShape3D CreateColliderShape3D_T()
        {
            ICylinderColliderShape3D cylinder = this.Managers.PhysicManager3D.CreateColliderShape<ICylinderColliderShape3D>();
            cylinder.Radius = this.radius;
            cylinder.Height = this.height;

            return cylinder;
        }

        protected override void RefreshShapeDimensions()
        {
            if (this.physicColliderShape != null)
            {
                float finalRadius = this.radius;
                float finalHeight = this.height;

                if (this.ownerModel != null && this.ownerModel.BoundingBox != null)
                {
                    var bbox = this.ownerModel.BoundingBox.Value.HalfExtent * 2;
                    finalRadius *= Math.Max(bbox.X, bbox.Z);
                    finalHeight *= bbox.Y;
                }

                this.physicColliderShape.Radius = finalRadius;
                this.physicColliderShape.Height = finalHeight;
            }

            this.RaiseShapeChanged();
        }

        protected override void RefreshHierarchyTransform()
        {
            this.OffsetTransform = this.RefreshOffsetTransform(this.Offset, this.orientationOffset);
        }
    }

    /// <summary>
    /// Builds one backend mesh shape per mesh of the bound model and keeps them in colliders.
    /// InternalColliderShape holds only the last non-null one, so body registration, scaling,
    /// sizing and offsets loop over the array instead.
    /// </summary>
    [AllowMultipleInstances]
    public class MeshCollider3D : Collider3D<IMeshColliderShape3D>
    {
        private Vector3 size;

        private Quaternion orientationOffset;

        /// <summary>
        /// One slot per model mesh, in Meshes order, so indexes match GetBoneByMeshIndex; guarded
        /// by lock(this) while shapes are built, added or deleted.
        /// </summary>
        private IMeshColliderShape3D[] colliders;

        [BindComponent(source: BindComponentSource.Owner, isExactType: false, isRequired: true)]
        private BaseModel model;

        /// <summary>
        /// Read only when shapes are created, so a change takes effect on the next rebuild, such as
        /// after a model refresh.
        /// </summary>
        private bool isConvex;

        /// <summary>
        /// Flag to indicate that shape creation use a thread.
        /// </summary>
        public bool AsyncShapeCreation;

        public MeshCollider3D()
        {
            this.size = Vector3.One;

            this.orientationOffset = Quaternion.Identity;
        }

        public bool IsConvex
        {
            get
            {
                return this.isConvex;
            }

            set
            {
                this.isConvex = value;
            }
        }

        /// <summary>
        /// Per-mesh size factor, multiplied by each mesh's bone scale.
        /// </summary>
        public Vector3 Size
        {
            get
            {
                return this.size;
            }

            set
            {
                this.size = value;

                this.RefreshShapeDimensions();
            }
        }

        [Evergine.Common.Attributes.DontRenderProperty]
        public Quaternion OrientationOffset
        {
            get
            {
                return this.orientationOffset;
            }

            set
            {
                this.orientationOffset = value;

                if (this.IsAttached)
                {
                    this.RefreshHierarchyTransform();
                }
            }
        }

        [Evergine.Common.Attributes.IgnoreEvergine]
        [Evergine.Common.Attributes.RenderProperty(typeof(Evergine.Common.Attributes.Converters.Vector3RadianToDegreeConverter))]
        public Vector3 RotationOffset
        {
            get
            {
                return Quaternion.ToEuler(this.orientationOffset);
            }

            set
            {
                this.OrientationOffset = Quaternion.CreateFromYawPitchRoll(value.Y, value.X, value.Z);
            }
        }

        /// <summary>
        /// Adds every non-null per-mesh shape to the body under the lock, so the array cannot be
        /// swapped by a background build midway.
        /// </summary>
        protected override void AddShapeToRigidBody()
        {
            lock (this)
            {
                for (int i = 0; i < this.colliders.Length; i++)
                {
                    if (this.colliders[i] != null)
                    {
                        this.physicBody.InternalBody.AddColliderShape(this.colliders[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the base flow to handle many shapes and optional background creation. The model
        /// is asked to keep its CPU buffers before shapes are built from its meshes. In the async
        /// path only CreateColliderShape3D runs on a worker thread; adding to the body, offsets,
        /// scaling and sizing are queued through EvergineForegroundTask.
        /// </summary>
        protected override void BaseCreateColliderShape()
        {
            if (this.model is Evergine.Components.Graphics3D.MeshComponent mesh)
            {
                mesh.Model?.RetainCPUBuffer();
            }

            this.RefreshRigidBody();

            if (!this.AsyncShapeCreation)
            {
                lock (this)
                {
                    this.InternalColliderShape = this.CreateColliderShape3D();
                    if (this.InternalColliderShape != null)
                    {
                        if (this.physicBody != null && this.physicBody.InternalBody != null)
                        {
                            this.AddShapeToRigidBody();
                        }

                        this.Offset = this.offset;
                        // Scaling is set on every per-mesh shape, not just on
                        // InternalColliderShape.
                        for (int i = 0; i < this.colliders.Length; i++)
                        {
                            if (this.colliders[i] != null)
                            {
                                this.colliders[i].LocalScaling = this.Transform3D.Scale;
                            }
                        }

                        this.RefreshShapeDimensions();
                    }
                }
            }
            else
            {
                Task.Run(() =>
                {
                    lock (this)
                    {
                        this.InternalColliderShape = this.CreateColliderShape3D();
                        if (this.InternalColliderShape != null)
                        {
                            Evergine.Framework.Threading.EvergineForegroundTask.Run(() =>
                            {
                                if (this.physicBody != null && this.physicBody.InternalBody != null)
                                {
                                    this.AddShapeToRigidBody();
                                }

                                this.Offset = this.offset;
                                for (int i = 0; i < this.colliders.Length; i++)
                                {
                                    if (this.colliders[i] != null)
                                    {
                                        this.colliders[i].LocalScaling = this.Transform3D.Scale;
                                    }
                                }

                                this.RefreshShapeDimensions();
                            });
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Returns null when there is no model. Each mesh with primitives gets a shape built with
        /// the IsConvex flag, and the whole array replaces colliders.
        /// </summary>
        protected override IMeshColliderShape3D CreateColliderShape3D_T()
        {
            if (this.model == null)
            {
                return null;
            }

            IMeshColliderShape3D[] cols = new IMeshColliderShape3D[this.model.MeshCount];
            IMeshColliderShape3D result = null;
            for (int i = 0; i < cols.Length; i++)
            {
                Mesh mesh = this.model.Meshes.ElementAt(i);

                // Meshes with no primitives, or that no shape is built from, leave a null slot, so
                // every loop over colliders must check for null.
                if (mesh.PrimitiveCount == 0)
                {
                    continue;
                }

                cols[i] = this.Managers.PhysicManager3D.CreateColliderShape<IMeshColliderShape3D>(mesh, this.isConvex);
                // Keeps the latest non-null shape: slots [A, null, B] return B.
                result = cols[i] ?? result;
            }

            this.colliders = cols;

            return result;
        }

        /// <summary>
        /// Old shapes are removed and disposed before new ones are built from the refreshed model.
        /// </summary>
        protected override void OnModelRefreshed()
        {
            this.DeleteColliders();
            this.BaseCreateColliderShape();
        }

        /// <summary>
        /// The base handling covers only InternalColliderShape; sizes and per-mesh offsets are then
        /// refreshed for every shape.
        /// </summary>
        protected override void OnScaleChanged(object sender, EventArgs e)
        {
            base.OnScaleChanged(sender, e);
            this.RefreshShapeDimensions();
        }

        /// <summary>
        /// Removes each shape from the body when one is linked, disposes it, and clears the array,
        /// all under the lock.
        /// </summary>
        private void DeleteColliders()
        {
            lock (this)
            {
                if (this.colliders != null)
                {
                    foreach (IMeshColliderShape3D col in this.colliders)
                    {
                        if (col != null)
                        {
                            if (this.physicBody != null && this.physicBody.InternalBody != null)
                            {
                                this.physicBody.InternalBody.RemoveColliderShape(col);
                            }

                            col.Dispose();
                        }
                    }
                }

                this.colliders = null;
            }
        }

        /// <summary>
        /// Each shape's size is Size times its bone's absolute scale, e.g. Size (1,1,1) with bone
        /// scale (2,1,1) gives (2,1,1); meshes without a bone use Size as it is. Offsets are
        /// refreshed afterwards.
        /// </summary>
        protected override void RefreshShapeDimensions()
        {
            if (this.colliders != null)
            {
                for (int i = 0; i < this.colliders.Length; i++)
                {
                    IMeshColliderShape3D physicShape = this.colliders[i];
                    if (physicShape != null)
                    {
                        Vector3 boxSize = this.size;
                        Evergine.Common.Graphics.Bone bone = this.model.GetBoneByMeshIndex(i);

                        if (bone != null)
                        {
                            boxSize *= bone.AbsoluteTransform.Scale;
                        }

                        physicShape.Size = boxSize;
                    }
                }

                this.RefreshHierarchyTransform();
            }

            this.RaiseShapeChanged();
        }

        /// <summary>
        /// Each shape gets its bone pose followed by the shared offset and rotation. The bounding
        /// box center is not added (centerBBox false) because bones place the meshes.
        /// OffsetTransform is reused per mesh, so each assignment also reaches
        /// InternalColliderShape, and it ends up holding the last shape's bone pose.
        /// </summary>
        protected override void RefreshHierarchyTransform()
        {
            if (this.colliders == null)
            {
                return;
            }

            Matrix4x4 rotationoffsetTransform = this.RefreshOffsetTransform(this.Offset, this.orientationOffset, false);

            for (int i = 0; i < this.colliders.Length; i++)
            {
                IMeshColliderShape3D physicShape = this.colliders[i];

                if (physicShape != null)
                {
                    var bone = this.model.GetBoneByMeshIndex(i);

                    if (bone != null)
                    {
                        Vector3 position = bone.AbsoluteTransform.Translation;
                        Quaternion rotation = bone.AbsoluteTransform.Orientation;

                        this.OffsetTransform = Matrix4x4.CreateFromTR(position, rotation);
                    }
                    else
                    {
                        // Meshes without a bone get only the shared offset pose.
                        this.OffsetTransform = Matrix4x4.Identity;
                    }

                    physicShape.OffsetTransform = this.OffsetTransform * rotationoffsetTransform;
                }
            }
        }
    }

    /// <summary>
    /// Sphere whose Radius scales with the largest bounding box dimension of the owner model.
    /// </summary>
    [AllowMultipleInstances]
    public class SphereCollider3D : Collider3D<ISphereColliderShape3D>
    {
        private float radius;

        public SphereCollider3D()
        {
            this.radius = 0.5f;
        }

        public float Radius
        {
            get
            {
                return this.radius;
            }

            set
            {
                // Clamped to MinSize, so 0 or a negative value becomes 0.0001.
                this.radius = Math.Max(value, MinSize);
                this.RefreshShapeDimensions();
            }
        }

        /// <summary>
        /// Radius times the largest component of entity scale times box size: Radius 0.5, scale
        /// (1,2,1) and box size (2,2,2) give 0.5*4=2.
        /// </summary>
        public float EffectiveRadius
        {
            get
            {
                Vector3 finalSize = this.Transform3D.Scale;

                if (this.ownerModel != null && this.ownerModel.BoundingBox != null)
                {
                    finalSize *= this.ownerModel.BoundingBox.Value.HalfExtent * 2;
                }

                return this.radius * finalSize.Max();
            }
        }

        protected override ISphereColliderShape3D CreateColliderShape3D_T()
        {
            ISphereColliderShape3D sphere = this.Managers.PhysicManager3D.CreateColliderShape<ISphereColliderShape3D>();
            sphere.Radius = this.radius;

            return sphere;
        }

        /// <summary>
        /// Scale is left out here because the shape carries it through LocalScaling; a box size of
        /// (1,3,2) with Radius 0.5 gives 1.5.
        /// </summary>
        protected override void RefreshShapeDimensions()
        {
            if (this.physicColliderShape != null)
            {
                float finalRadius = this.radius;

                if (this.ownerModel != null && this.ownerModel.BoundingBox != null)
                {
                    Vector3 finalSize = this.ownerModel.BoundingBox.Value.HalfExtent * 2;
                    finalRadius *= Math.Max(finalSize.X, Math.Max(finalSize.Y, finalSize.Z));
                }

                this.physicColliderShape.Radius = finalRadius;
            }

            this.RaiseShapeChanged();
        }
    }
}
