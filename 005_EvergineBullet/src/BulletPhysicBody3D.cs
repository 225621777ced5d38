/*
 * Wraps a BulletSharp collision object as an Evergine 3D physics body, converting between engine
 * space and Bullet space wherever transforms and velocities cross. Positions are multiplied by the
 * manager's PhysicWorldResolution going in and divided coming out. A non-identity collider offset
 * is folded into the Bullet transform and undone by its inverse on reads. Caller-added shapes are
 * kept in a set while one attached collider switches between a shared empty collider, the lone
 * shape, or a compound of all of them. Creation waits while the manager is locked until
 * RegenerateBody runs, and AddToWorld registers the created object with the Bullet world.
 */
using BulletSharp;
using Evergine.Framework;
using Evergine.Framework.Physics3D;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evergine.Bullet
{
    /// <summary>
    /// Subclasses create the concrete Bullet object in InstantiateCollisionObject. Most forwarding
    /// properties below return a zero, false, None or identity default while physicBody is null,
    /// and their setters are then ignored.
    /// </summary>
    public abstract class BulletPhysicBody3D : DisposableObject, IPhysicBody3D
    {
        /// <summary>
        /// One instance is shared by every body and is attached whenever a body has no shapes.
        /// </summary>
        protected static BulletEmptyCollider3D EmptyCollider = new BulletEmptyCollider3D();

        internal BulletPhysicManager3D Simulation3D;
        /// <summary>
        /// Native Bullet object; it stays null before creation, including while the manager was
        /// locked, and after Destroy.
        /// </summary>
        internal BulletSharp.CollisionObject physicBody;
        protected PhysicBodyDef3D bodyDef;
        /// <summary>
        /// Shapes added through AddColliderShape. The set rejects duplicates, and its count decides
        /// whether collider is the empty collider, a single shape or a compound.
        /// </summary>
        protected internal HashSet<BulletCollider3D> colliders;
        /// <summary>
        /// The shape actually attached to physicBody. It is not always a member of colliders, since
        /// it may be EmptyCollider or a compound built from them.
        /// </summary>
        protected internal BulletCollider3D collider;
        protected PhysicBody3D bodyComponent;
        /// <summary>
        /// Inverse of ToBulletWorld; both stay identity while hasOffset is false.
        /// </summary>
        internal Matrix4x4 ToEvergineWorld;
        /// <summary>
        /// Collider offset with its translation scaled by PhysicWorldResolution, placed in front of
        /// engine transforms before they reach Bullet.
        /// </summary>
        internal Matrix4x4 ToBulletWorld;
        protected Vector3 offsetScale;
        /// <summary>
        /// True only when the attached collider's offset is not identity; it gates every use of the
        /// two offset matrices.
        /// </summary>
        protected bool hasOffset;
        protected CollisionCategory3D collisionCategories;
        protected CollisionCategory3D maskBits;
        /// <summary>
        /// Keeps physicBody from being added to the world twice, or removed when it was never
        /// added.
        /// </summary>
        private bool addedToWorld = false;

        /// <summary>
        /// Occurs when a new shape is added or removed.
        /// </summary>
        internal event EventHandler OnColliderCollectionChanged;

        /// <summary>
        /// Assignment goes through SetNewCollider, so it moves event subscriptions and re-applies
        /// the shape offset rather than just storing the field.
        /// </summary>
        protected BulletCollider3D Collider
        {
            get { return this.collider; }
            set { this.SetNewCollider(value); }
        }

        /// <summary>
        /// Null when the attached collider is not a compound; assigning routes through Collider.
        /// </summary>
        protected BulletCompoundCollider3D CompoundCollider
        {
            get => this.collider as BulletCompoundCollider3D;
            set => this.Collider = value;
        }

        /// <summary>
        /// Creates the native object right away unless the manager is locked, in which case only
        /// the definition is kept.
        /// </summary>
        public BulletPhysicBody3D(BulletPhysicManager3D simulation3D, PhysicBodyDef3D bodyDef)
        {
            this.Simulation3D = simulation3D;
            this.colliders = new HashSet<BulletCollider3D>();
            this.ToEvergineWorld = Matrix4x4.Identity;
            this.ToBulletWorld = Matrix4x4.Identity;
            this.BaseInstantiateCollisionObject(bodyDef);
        }

        public object InternalBody => this.physicBody;

        public PhysicBody3D BodyComponent
        {
            get => this.bodyComponent;
            set => this.bodyComponent = value;
        }

        public bool IsSensor
        {
            get
            {
                if (this.physicBody == null)
                {
                    return false;
                }

                return (this.physicBody.CollisionFlags & CollisionFlags.NoContactResponse) == CollisionFlags.NoContactResponse;
            }

            set
            {
                if (this.physicBody != null)
                {
                    if (value)
                    {
                        this.physicBody.CollisionFlags |= CollisionFlags.NoContactResponse;
                    }
                    else
                    {
                        // Clears the flag with XOR only after confirming it is set, because XOR on
                        // a clear bit would set it instead.
                        if ((this.physicBody.CollisionFlags & CollisionFlags.NoContactResponse) != 0)
                        {
                            this.physicBody.CollisionFlags ^= CollisionFlags.NoContactResponse;
                        }
                    }
                }
            }
        }

        public float Friction
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0;
                }

                return this.physicBody.Friction;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.Friction = value;
                }
            }
        }

        public float Restitution
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0;
                }

                return this.physicBody.Restitution;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.Restitution = value;
                }
            }
        }

        public StaticBody3DFlags Flags
        {
            get
            {
                if (this.physicBody == null)
                {
                    return StaticBody3DFlags.None;
                }

                // Casts the raw Bullet flag bits to StaticBody3DFlags, and back in the setter,
                // without mapping individual values.
                return (StaticBody3DFlags)this.physicBody.CollisionFlags;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.CollisionFlags = (CollisionFlags)value;
                }
            }
        }

        /// <summary>
        /// Reads Bullet's world transform, strips the collider offset by multiplying with
        /// ToEvergineWorld, then converts the translation back to engine units.
        /// </summary>
        public Matrix4x4 Transform
        {
            get
            {
                this.physicBody.GetWorldTransform(out Matrix4x4 transform);

                if (this.hasOffset)
                {
                    Matrix4x4.Multiply(ref this.ToEvergineWorld, ref transform, out transform);
                }

                // Only the translation is divided, and the rotation part is left as is. Example: a
                // Bullet translation of (20, 0, 10) at a resolution of 10 reads back as (2, 0, 1).
                transform.Translation /= this.Simulation3D.PhysicWorldResolution;
                return transform;
            }
        }

        /// <summary>
        /// Yields the shapes added by callers, not the attached compound or empty collider.
        /// </summary>
        public IEnumerable<IColliderShape3D> ColliderShapes
        {
            get
            {
                foreach (IColliderShape3D collider in this.colliders)
                {
                    yield return collider;
                }
            }
        }

        public Vector3 AnisotropicFriction
        {
            get
            {
                if (this.physicBody == null)
                {
                    return Vector3.Zero;
                }

                return this.physicBody.AnisotropicFriction;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.AnisotropicFriction = value;
                }
            }
        }

        public float CcdMotionThreshold
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0;
                }

                return this.physicBody.CcdMotionThreshold;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.CcdMotionThreshold = value;
                }
            }
        }

        public float CcdSweptSphereRadius
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0;
                }

                return this.physicBody.CcdSweptSphereRadius;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.CcdSweptSphereRadius = value;
                }
            }
        }

        public int CompanionId
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0;
                }

                return this.physicBody.CompanionId;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.CompanionId = value;
                }
            }
        }

        public float ContactDamping
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0;
                }

                return this.physicBody.ContactDamping;
            }
        }

        public float ContactProcessingThreshold
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0;
                }

                return this.physicBody.ContactProcessingThreshold;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.ContactProcessingThreshold = value;
                }
            }
        }

        public float ContactStiffness
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0;
                }

                return this.physicBody.ContactStiffness;
            }
        }

        public float DeactivationTime
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0;
                }

                return this.physicBody.DeactivationTime;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.DeactivationTime = value;
                }
            }
        }

        public bool HasContactResponse
        {
            get
            {
                if (this.physicBody == null)
                {
                    return false;
                }

                return this.physicBody.HasContactResponse;
            }
        }

        public float HitFraction
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0;
                }

                return this.physicBody.HitFraction;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.HitFraction = value;
                }
            }
        }

        public Vector3 InterpolationAngularVelocity
        {
            get
            {
                if (this.physicBody == null)
                {
                    return Vector3.Zero;
                }

                // Both interpolation velocities divide by the resolution on read and multiply on
                // write. With a resolution of 10, a stored 20 reads as 2, and writing 2 stores 20.
                return this.physicBody.InterpolationAngularVelocity / this.Simulation3D.PhysicWorldResolution;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.InterpolationAngularVelocity = value * this.Simulation3D.PhysicWorldResolution;
                }
            }
        }

        public Vector3 InterpolationLinearVelocity
        {
            get
            {
                if (this.physicBody == null)
                {
                    return Vector3.Zero;
                }

                return this.physicBody.InterpolationLinearVelocity / this.Simulation3D.PhysicWorldResolution;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.InterpolationLinearVelocity = value * this.Simulation3D.PhysicWorldResolution;
                }
            }
        }

        public Matrix4x4 InterpolationWorldTransform
        {
            get
            {
                if (this.physicBody == null)
                {
                    return Matrix4x4.Identity;
                }

                // Passed through unchanged, without the resolution scaling or collider offset that
                // Transform applies.
                return this.physicBody.InterpolationWorldTransform;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.InterpolationWorldTransform = value;
                }
            }
        }

        public bool IsActive
        {
            get
            {
                if (this.physicBody == null)
                {
                    return false;
                }

                return this.physicBody.IsActive;
            }
        }

        public int IslandTag
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0;
                }

                return this.physicBody.IslandTag;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.IslandTag = value;
                }
            }
        }

        public virtual bool IsKinematicObject => false;

        /// <summary>
        /// Base bodies report static and not kinematic; subclasses override these two to change
        /// IsStaticOrKinematicObject.
        /// </summary>
        public virtual bool IsStaticObject => true;

        public bool IsStaticOrKinematicObject => this.IsStaticObject || this.IsKinematicObject;

        public float RollingFriction
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0;
                }

                return this.physicBody.RollingFriction;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.RollingFriction = value;
                }
            }
        }

        public float SpinningFriction
        {
            get
            {
                if (this.physicBody == null)
                {
                    return 0;
                }

                return this.physicBody.SpinningFriction;
            }

            set
            {
                if (this.physicBody != null)
                {
                    this.physicBody.SpinningFriction = value;
                }
            }
        }

        public CollisionCategory3D CollisionCategories
        {
            get => this.collisionCategories;
            // The value is always kept in the field so BaseAddToWorld can pass it to the world.
            // The broadphase handle is updated at once only when the object already has one, such
            // as after being added to the world.
            set
            {
                this.collisionCategories = value;
                if (this.physicBody?.BroadphaseHandle != null)
                    this.physicBody.BroadphaseHandle.CollisionFilterGroup = (int)value;
            }
        }

        /// <summary>
        /// Same pattern as CollisionCategories, writing the broadphase collision filter mask
        /// instead.
        /// </summary>
        public CollisionCategory3D MaskBits
        {
            get => this.maskBits;
            set
            {
                this.maskBits = value;
                if (this.physicBody?.BroadphaseHandle != null)
                    this.physicBody.BroadphaseHandle.CollisionFilterMask = (int)value;
            }
        }

        /// <summary>
        /// Ignores shapes that are not Bullet colliders or are already added.
        /// </summary>
        public virtual void AddColliderShape(IColliderShape3D shape)
        {
            if (!(shape is BulletCollider3D bulletShape) || this.colliders.Contains(bulletShape))
            {
                return;
            }

            // The switch reads the count before the new shape is recorded, so 0 means this is the
            // first shape and 1 means a second one is arriving.
            switch (this.colliders.Count)
            {
                case 0:
                    this.Collider = bulletShape;
                    break;
                // Going from one shape to two replaces the single collider with a new compound
                // holding the existing shape and the new one. For example, adding C to {A}
                // attaches compound(A, C).
                case 1:
                    var compoundShape = new BulletCompoundCollider3D(this);
                    compoundShape.AddCollider(this.collider);
                    compoundShape.AddCollider(bulletShape);
                    this.CompoundCollider = compoundShape;
                    break;
                default:
                    // With two or more shapes the compound already exists, so the shape is
                    // appended to it.
                    this.CompoundCollider?.AddCollider(bulletShape);
                    break;
            }

            // The shape and its back-link are recorded after the collider switch, and the debug
            // flag is then refreshed over the updated set.
            this.colliders.Add(bulletShape);
            bulletShape.Body = this;
            this.RefreshDebugDrawFlag();

            this.OnColliderCollectionChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Mirrors AddColliderShape: unknown or unregistered shapes are ignored, and here the
        /// switch reads the count after removal.
        /// </summary>
        public virtual void RemoveColliderShape(IColliderShape3D shape)
        {
            if (!(shape is BulletCollider3D bulletShape))
            {
                return;
            }

            if (!this.colliders.Remove(bulletShape))
            {
                return;
            }

            switch (this.colliders.Count)
            {
                case 0:
                    // The empty collider is attached without events; SetNewCollider then removes
                    // and re-adds the body in the world.
                    this.SetNewCollider(EmptyCollider, false);
                    break;
                case 1:
                    // When one shape is left, for example after removing B from compound(A, B), A
                    // is detached from the compound, the compound is disposed, and A becomes the
                    // attached collider directly.
                    BulletCollider3D remainingCollider = this.colliders.FirstOrDefault();
                    this.CompoundCollider.RemoveCollider(remainingCollider);
                    this.CompoundCollider?.Dispose();
                    this.Collider = remainingCollider;
                    break;
                default:
                    (this.collider as BulletCompoundCollider3D)?.RemoveCollider(bulletShape);
                    break;
            }

            // Clears the shape's back-link so it no longer refers to this body.
            bulletShape.Body = null;
            this.RefreshDebugDrawFlag();

            this.OnColliderCollectionChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Index lookups go to the attached collider, so indices refer to its sub-colliders, not to
        /// the order of the colliders set.
        /// </summary>
        public IColliderShape3D GetColliderShapeByIndex(int index) =>
            this.collider.GetSubCollider(index);

        public int GetColliderShapeIndex(BulletCollider3D shape) =>
            this.collider.GetSubColliderIndex(shape);

        internal BulletCollider3D GetConvexCollider() => this.collider.GetConvexShape();

        protected abstract void InstantiateCollisionObject(PhysicBodyDef3D bodyDef);

        /// <summary>
        /// Builds a Bullet world matrix from an engine pose: the position is scaled, combined with
        /// the rotation, then the collider offset is placed in front. Example: position (1, 2, 3)
        /// at resolution 10 becomes translation (10, 20, 30) before any offset. Position is passed
        /// by ref, so the caller's variable is scaled in place.
        /// </summary>
        protected void ComputeTransform(ref Vector3 position, ref Quaternion orientation, out Matrix4x4 transform)
        {
            position *= this.Simulation3D.PhysicWorldResolution;
            Matrix4x4.CreateFromTR(ref position, ref orientation, out transform);
            if (this.hasOffset)
            {
                transform = this.ToBulletWorld * transform;
            }
        }

        /// <summary>
        /// Nothing happens while physicBody is null. Position is a by-value parameter here, so the
        /// in-place scaling inside ComputeTransform does not reach the caller.
        /// </summary>
        public virtual void SetTransform(Vector3 position, Quaternion orientation, Vector3 scale)
        {
            if (this.physicBody != null)
            {
                this.ComputeTransform(ref position, ref orientation, out Matrix4x4 transform);
                this.physicBody.WorldTransform = transform;
            }
        }

        /// <summary>
        /// Subscribed by SetNewCollider; it re-applies the attached collider's new offset while
        /// keeping the body's engine-space pose.
        /// </summary>
        private void Collider_OnOffsetTransformChanged(object sender, EventArgs e)
        {
            this.SetBodyOffset(this.collider.OffsetTransform);
        }

        /// <summary>
        /// Subscribed by SetNewCollider; it swaps the collider's replacement Bullet shape onto the
        /// body.
        /// </summary>
        private void Collider_OnShapeInstanceChanged(object sender, EventArgs e)
        {
            if (this.physicBody != null)
            {
                this.physicBody.CollisionShape = this.collider.InternalShape;
            }
        }

        /// <summary>
        /// Changes the offset without moving the body in engine space. The current engine transform
        /// is recovered with the old inverse, then the new offset is put in front of it. physicBody
        /// must not be null here.
        /// </summary>
        internal void SetBodyOffset(Matrix4x4 offset)
        {
            Matrix4x4 engineWorldTransform = this.hasOffset ?
                this.ToEvergineWorld * this.physicBody.WorldTransform :
                this.physicBody.WorldTransform;

            // An identity offset turns offsetting off entirely, so later reads and writes skip the
            // matrix products.
            this.hasOffset = offset != Matrix4x4.Identity;

            if (this.hasOffset)
            {
                this.ToBulletWorld = offset;
                // Only the offset's translation is scaled, matching how ComputeTransform scales
                // engine positions. For example, an offset translation of (0, 1, 0) at resolution
                // 10 becomes (0, 10, 0), and ToEvergineWorld becomes its inverse.
                this.ToBulletWorld.Translation *= this.Simulation3D.PhysicWorldResolution;

                this.ToEvergineWorld = this.ToBulletWorld;
                this.ToEvergineWorld.Invert();

                this.physicBody.WorldTransform = this.ToBulletWorld * engineWorldTransform;
            }
            else
            {
                this.ToEvergineWorld = this.ToBulletWorld = Matrix4x4.Identity;
                this.physicBody.WorldTransform = engineWorldTransform;
            }
        }

        /// <summary>
        /// Restores the engine-space transform and drops any offset. It runs from
        /// RemoveColliderEvents before a collider is swapped, so the next SetBodyOffset starts from
        /// an unoffset transform.
        /// </summary>
        internal void ResetBodyOffset()
        {
            if (this.physicBody == null)
            {
                return;
            }

            Matrix4x4 engineWorldTransform = this.hasOffset ?
                this.ToEvergineWorld * this.physicBody.WorldTransform :
                this.physicBody.WorldTransform;

            this.hasOffset = false;
            this.ToEvergineWorld = this.ToBulletWorld = Matrix4x4.Identity;

            this.physicBody.WorldTransform = engineWorldTransform;
        }

        /// <summary>
        /// Keeps Bullet's debug visualization flag in step with the DebugDraw settings of the
        /// shapes.
        /// </summary>
        private void RefreshDebugDrawFlag()
        {
            if (this.physicBody == null)
                return;

            // The AND leaves true only when every shape has DebugDraw set, or when there are no
            // shapes. A single shape with DebugDraw false sets DisableVisualizeObject for the
            // whole body; shapes with true and false, for example, hide it.
            bool isDebugDrawDisabled = true;
            foreach (var item in this.colliders)
            {
                isDebugDrawDisabled &= item.DebugDraw;
            }

            if (!isDebugDrawDisabled)
            {
                this.physicBody.CollisionFlags |= CollisionFlags.DisableVisualizeObject;
            }
            else
            {
                this.physicBody.CollisionFlags &= ~CollisionFlags.DisableVisualizeObject;
            }
        }

        protected void BaseInstantiateCollisionObject(PhysicBodyDef3D bodyDef)
        {
            // While the manager is locked only the definition is saved, and physicBody stays null
            // until RegenerateBody calls here again.
            if (this.Simulation3D.IsLocked)
            {
                this.bodyDef = bodyDef;
            }
            else
            {
                this.bodyDef = null;

                this.bodyComponent = bodyDef.BodyComponent;

                // Starting from the shared empty collider gives a created body an attached
                // collider before any shape is added.
                this.collider = EmptyCollider;

                this.collisionCategories = bodyDef.CollisionCategories;
                this.maskBits = bodyDef.MaskBits;

                this.InstantiateCollisionObject(bodyDef);

                // The CCD and sensor settings are applied after the subclass creates physicBody,
                // because their setters do nothing while it is null.
                this.CcdMotionThreshold = bodyDef.CcdMotionThreshold;
                this.CcdSweptSphereRadius = bodyDef.CcdSweptSphereRadius;
                this.IsSensor = bodyDef.IsSensor;
            }
        }

        internal void AddToWorld()
        {
            if (this.physicBody != null)
            {
                // Repeat calls do not add the object twice because BaseAddToWorld checks
                // addedToWorld.
                this.BaseAddToWorld();
                //Recreate collider to register again the events
                this.SetNewCollider(this.collider, true);
            }
        }

        /// <summary>
        /// Registers the object with the stored categories and mask as its Bullet filter group and
        /// mask. The flag is set even when the manager or its world is null and nothing was added.
        /// </summary>
        protected virtual void BaseAddToWorld()
        {
            if (!this.addedToWorld)
            {
                this.Simulation3D?.World?.AddCollisionObject(this.physicBody, (int)collisionCategories, (int)this.maskBits);
                this.addedToWorld = true;
            }
        }

        /// <summary>
        /// Unsubscribes collider events first, which also strips the body offset, then removes the
        /// object from the world.
        /// </summary>
        internal void RemoveFromWorld()
        {
            this.RemoveColliderEvents();
            this.BaseRemoveFromWorld();
        }

        /// <summary>
        /// Removes the object only when the world exists and the object was added; otherwise the
        /// flag is left unchanged.
        /// </summary>
        protected virtual void BaseRemoveFromWorld()
        {
            var world = this.Simulation3D?.World;
            if (world != null && this.addedToWorld)
            {
                world.RemoveCollisionObject(this.physicBody);
                this.addedToWorld = false;
            }
        }

        /// <summary>
        /// Regenerate this body.
        /// </summary>
        internal void RegenerateBody()
        {
            // Does nothing if the body already exists; otherwise it replays creation from the
            // definition saved while the manager was locked.
            if (this.physicBody == null)
            {
                this.BaseInstantiateCollisionObject(this.bodyDef);
            }
        }

        /// <summary>
        /// Old events are removed and the offset reset, the new shape and its offset are applied,
        /// then either events are subscribed or the object is re-registered with the world.
        /// </summary>
        private void SetNewCollider(BulletCollider3D newCollider, bool registerEvents = true)
        {
            this.RemoveColliderEvents();

            this.collider = newCollider;

            if (this.physicBody != null)
            {
                this.physicBody.CollisionShape = newCollider.InternalShape;
                this.SetBodyOffset(newCollider.OffsetTransform);

                if (registerEvents)
                {
                    // Unsubscribing before subscribing keeps a handler from being attached twice
                    // when the same collider is set again, as AddToWorld does.
                    this.collider.OnShapeInstanceChanged -= this.Collider_OnShapeInstanceChanged;
                    this.collider.OnShapeInstanceChanged += this.Collider_OnShapeInstanceChanged;

                    this.collider.OnOffsetTransformChanged -= this.Collider_OnOffsetTransformChanged;
                    this.collider.OnOffsetTransformChanged += this.Collider_OnOffsetTransformChanged;
                }
                else
                {
                    // This branch is used for the empty collider. Removing and re-adding
                    // re-registers the object after the shape change; if it was not in the world,
                    // this adds it.
                    this.BaseRemoveFromWorld();
                    this.BaseAddToWorld();
                }
            }
        }

        private void RemoveColliderEvents()
        {
            if (this.collider != null)
            {
                this.collider.OnShapeInstanceChanged -= this.Collider_OnShapeInstanceChanged;
                this.collider.OnOffsetTransformChanged -= this.Collider_OnOffsetTransformChanged;

                // Resetting here means each new collider's offset is applied to a plain
                // engine-space transform.
                this.ResetBodyOffset();
            }
        }

        /// <summary>
        /// Leaves the world before disposing, then nulls physicBody so later property reads return
        /// their defaults.
        /// </summary>
        protected override void Destroy()
        {
            this.RemoveFromWorld();
            this.physicBody?.Dispose();
            this.physicBody = null;
        }
    }
}
