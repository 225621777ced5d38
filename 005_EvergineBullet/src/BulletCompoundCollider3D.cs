/*
 * Groups several colliders under one native compound shape. Each added collider becomes a native
 * child with its offset transform, and the compound subscribes to its events to update the child's
 * transform in place or remove and re-add it when its scale or shape instance changes. A managed
 * list keeps colliders in the order they were added, while a dictionary maps each collider to its
 * current native child index and is rebuilt after every structural change. Lookups of native
 * children rely on each child shape's UserObject being the owning collider wrapper.
 */
using System;
using System.Collections.Generic;
using BulletSharp;
using Evergine.Framework.Physics3D;

namespace Evergine.Bullet
{
    public sealed class BulletCompoundCollider3D : BulletCollider3D<CompoundShape>
    {
        /// <summary>
        /// Kept in add order; GetSubCollider and GetSubColliderIndex use this order, not native
        /// child order.
        /// </summary>
        internal List<BulletCollider3D> colliders;
        /// <summary>
        /// Maps collider to native child index; only valid after the last RefreshIndices call.
        /// </summary>
        private Dictionary<BulletCollider3D, int> colliderIndices;

        public BulletCompoundCollider3D(BulletPhysicBody3D body)
        {
            this.Body = body;
            this.Shape = new CompoundShape(true, 0);
            this.Shape.UserObject = this;

            this.colliders = new List<BulletCollider3D>();
            this.colliderIndices = new Dictionary<BulletCollider3D, int>();
        }

        public void AddCollider(BulletCollider3D collider)
        {
            this.colliders.Add(collider);
            this.Shape.AddChildShape(collider.OffsetTransform, collider.InternalShape);
            // Unsubscribing before subscribing keeps a single handler even if the same collider is
            // added again.
            collider.OnLocalScalingChanged -= this.Collider_OnLocalScalingChanged;
            collider.OnLocalScalingChanged += this.Collider_OnLocalScalingChanged;
            collider.OnOffsetTransformChanged -= this.Collider_OnOffsetTransformChanged;
            collider.OnOffsetTransformChanged += this.Collider_OnOffsetTransformChanged;
            // A new shape instance needs the same remove and re-add as a scaling change, so the
            // same handler serves both events.
            collider.OnShapeInstanceChanged -= this.Collider_OnLocalScalingChanged;
            collider.OnShapeInstanceChanged += this.Collider_OnLocalScalingChanged;
            // Rebuilt from the native child list, since adding or removing children can change
            // their indices.
            this.RefreshIndices();
        }

        private void RefreshIndices()
        {
            this.colliderIndices.Clear();
            for (var i = 0; i < this.Shape.NumChildShapes; i++)
            {
                // Every child's UserObject must be a distinct collider wrapper; a repeated wrapper
                // makes Dictionary.Add throw.
                var bulletShape = this.Shape.GetChildShape(i).UserObject as BulletCollider3D;
                this.colliderIndices.Add(bulletShape, i);
            }
        }

        public void RemoveCollider(BulletCollider3D collider)
        {
            // Only a collider that was in the list touches the native shape; unknown colliders are
            // ignored.
            if (this.colliders.Remove(collider))
            {
                var index = this.GetShapeIndex(collider);
                if (index < 0)
                {
                    return;
                }

                this.Shape.RemoveChildShapeByIndex(index);
                collider.OnLocalScalingChanged -= this.Collider_OnLocalScalingChanged;
                collider.OnOffsetTransformChanged -= this.Collider_OnOffsetTransformChanged;
                collider.OnShapeInstanceChanged -= this.Collider_OnLocalScalingChanged;
                this.RefreshIndices();
            }
        }

        internal override BulletCollider3D GetSubCollider(int index)
        {
            // Out-of-range indices give null instead of throwing.
            if (index < 0 || index >= this.colliders.Count)
            {
                return null;
            }

            return this.colliders[index];
        }

        internal override int GetSubColliderIndex(BulletCollider3D shape)
        {
            return this.colliders.IndexOf(shape);
        }

        internal override BulletCollider3D GetConvexShape()
        {
            for (int i = 0; i < this.colliders.Count; i++)
            {
                var convexes = this.colliders[i];
                var ret = convexes.GetConvexShape();
                if (ret != null)
                {
                    return ret;
                }
            }

            return null;
        }

        /// <summary>
        /// Scans native children by UserObject; when several match, the last index wins, and -1
        /// means not found.
        /// </summary>
        private int GetShapeIndex(BulletCollider3D collider)
        {
            var shapeIndex = -1;
            var nShapes = this.Shape.NumChildShapes;
            for (int i = 0; i < nShapes; ++i)
            {
                if (this.Shape.ChildList[i].ChildShape.UserObject == collider)
                {
                    shapeIndex = i;
                }
            }

            return shapeIndex;
        }

        private void Collider_OnOffsetTransformChanged(object sender, EventArgs e)
        {
            var collider = sender as BulletCollider3D;
            var index = 0;
            // Colliders without an index entry are ignored.
            if (this.colliderIndices.TryGetValue(collider, out index))
            {
                this.Shape.UpdateChildTransform(index, collider.OffsetTransform, true);
            }
        }

        private void Collider_OnLocalScalingChanged(object sender, EventArgs e)
        {
            var collider = sender as BulletCollider3D;
            var shapeIndex = this.GetShapeIndex(collider);
            if (shapeIndex < 0)
            {
                return;
            }

            // The child is removed and re-added so the compound picks up the collider's current
            // InternalShape, which may be a different object after a mesh rescale; the child then
            // moves to the end, hence the index rebuild.
            this.Shape.RemoveChildShapeByIndex(shapeIndex);
            this.Shape.AddChildShape(collider.OffsetTransform, collider.InternalShape);
            this.RefreshIndices();
        }

        /// <summary>
        /// Children manage their own dimensions, so the compound has nothing to recompute.
        /// </summary>
        protected override void InternalRefreshShapeDimension()
        {
        }
    }
}
