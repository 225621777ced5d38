/*
 * Defines the non-generic base shared by every Bullet collider wrapper, which subclasses fill with
 * a native shape, a physic manager reference and an owning body. Property setters push changes
 * into the native shape and then raise events, so a parent compound collider can update its child
 * entry. RefreshShapeDimension is the common path after a size change: the subclass recomputes
 * native dimensions first, then a rigid owner recomputes its mass properties from the new shape.
 * Dispose detaches from the body before the native shape is released.
 */
using System;
using Evergine.Framework.Physics3D;
using Evergine.Mathematics;

namespace Evergine.Bullet
{
    public abstract class BulletCollider3D : IColliderShape3D
    {
        /// <summary>
        /// Raised toward listeners such as a compound parent; scaling and instance changes make the
        /// parent remove and re-add the child, and offset changes update its child transform in
        /// place.
        /// </summary>
        internal event EventHandler OnLocalScalingChanged;
        internal event EventHandler OnOffsetTransformChanged;
        internal event EventHandler OnShapeInstanceChanged;

        /// <summary>
        /// Subclasses read PhysicWorldResolution from it when converting sizes into physics world
        /// units, so it must be set before any dimension refresh.
        /// </summary>
        internal BulletPhysicManager3D Simulation3D;
        internal BulletPhysicBody3D Body;
        protected Vector3 offset;
        private Matrix4x4 offsetTransform = Matrix4x4.Identity;

        /// <summary>
        /// Null in this base; generic subclasses return their typed shape, and the mesh collider
        /// may return an inner child shape instead.
        /// </summary>
        internal virtual BulletSharp.CollisionShape InternalShape { get; }
        internal virtual bool DebugDraw => true;
        public abstract Vector3 LocalScaling { get; set; }
        public abstract object InternalCollider { get; }
        public Matrix4x4 OffsetTransform
        {
            get => offsetTransform;
            set
            {
                this.offsetTransform = value;
                OnOffsetTransformChanged?.Invoke(this, null);
            }
        }

        public Collider3D ColliderComponent { get; set; }
        public virtual float Margin
        {
            get => InternalShape.Margin;
            // The native margin is written before the RefreshMargin hook, so a subclass that
            // recomputes dimensions from the margin sees the new value.
            set
            {
                InternalShape.Margin = value;
                RefreshMargin();
            }
        }

        /// <summary>
        /// Removing the collider from its body comes first, while the native shape still exists.
        /// </summary>
        public virtual void Dispose()
        {
            this.Body?.RemoveColliderShape(this);
            this.Body = null;
            this.OnLocalScalingChanged = null;
            this.InternalShape?.Dispose();
        }

        /// <summary>
        /// A single shape answers with itself for any index; the compound collider overrides this
        /// to index its children.
        /// </summary>
        internal virtual BulletCollider3D GetSubCollider(int index)
        {
            return this;
        }

        /// <summary>
        /// -1 means the collider is not a child here.
        /// </summary>
        internal virtual int GetSubColliderIndex(BulletCollider3D collider)
        {
            return -1;
        }

        /// <summary>
        /// Tells whether a world point lies inside the shape; shapes without an inside test say no.
        /// </summary>
        internal virtual bool PointTest(ref Vector3 point)
        {
            return false;
        }

        /// <summary>
        /// Returning null marks a shape that cannot serve as a convex shape; the empty and mesh
        /// colliders do this, and the compound returns the first non-null child result.
        /// </summary>
        internal virtual BulletCollider3D GetConvexShape()
        {
            return this;
        }

        internal void RefreshShapeDimension()
        {
            // Dimensions are refreshed before the mass update because rigid body mass properties
            // depend on the resized shape.
            this.InternalRefreshShapeDimension();
            if (this.Body is BulletRigidBody3D rigid)
            {
                rigid.RefreshMassProps();
            }
        }

        internal void FireOnLocalScalingChanged()
        {
            this.OnLocalScalingChanged?.Invoke(this, null);
        }

        protected void FireOnShapeInstanceChanged()
        {
            this.OnShapeInstanceChanged?.Invoke(this, null);
        }

        protected abstract void InternalRefreshShapeDimension();

        protected virtual void ColliderOffsetTransformChanged(object sender, EventArgs e)
        {
        }

        protected virtual void RefreshMargin()
        {
        }
    }
}
