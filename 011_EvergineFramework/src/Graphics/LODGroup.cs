/*
 * Picks one level of detail per frame for the entity tree under its owner. On each pre-render it
 * rebuilds the levels from the LODEntry components below the owner if the group is dirty, and
 * merges their model bounds into one local box. It then estimates how large that box appears from
 * the active camera, enables the first level whose threshold in LOD is below that size, and
 * disables the previous level. LODEntry changes only mark the group dirty, so every rebuild waits
 * for the next pre-render.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Managers;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evergine.Framework.Graphics
{
    public class LODGroup : Component
    {
        /// <summary>
        /// Starts dirty so the first pre-render builds the levels.
        /// </summary>
        private bool lodDirty = true;
        /// <summary>
        /// -1 means that no level is enabled.
        /// </summary>
        private int currentLOD = -1;
        /// <summary>
        /// Box in the owner's local space. It stays null when no entry model has a box, and then no
        /// level is selected.
        /// </summary>
        private BoundingBox? bounds = null;
        private LODLevel[] levels;
        private float currentCoverage = 0;

        /// <summary>
        /// Gets or sets the LOD bias.
        /// </summary>
        public float LODBias { get; set; } = 1;

        /// <summary>
        /// Gets or sets the LOD to screen coverage.
        /// </summary>
        public List<float> LOD { get; set; }

        /// <summary>
        /// Gets the current LOD.
        /// </summary>
        public int CurrentLOD => this.currentLOD;

        /// <summary>
        /// Gets the curren screen coverage.
        /// </summary>
        public float CurrentScreenCoverage => this.currentCoverage;

        /// <summary>
        /// Mark the LOD as dirty.
        /// </summary>
        public void MarkLODGroupDirty()
        {
            // Defers the rebuild to the next pre-render instead of walking the hierarchy on every
            // change.
            this.lodDirty = true;
        }

        /// <inheritdoc />
        protected override bool OnAttached()
        {
            this.MarkLODGroupDirty();
            return base.OnAttached();
        }

        /// <inheritdoc />
        protected override void OnActivated()
        {
            base.OnActivated();
            // LOD selection runs only while the component is active, because deactivation removes
            // this handler.
            this.Managers.RenderManager.OnPreRender += this.RenderManager_OnPreRender;
        }

        /// <inheritdoc />
        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            this.Managers.RenderManager.OnPreRender -= this.RenderManager_OnPreRender;
        }

        private void RenderManager_OnPreRender(object sender, EventArgs args)
        {
            var camera = this.Managers.RenderManager.ActiveCamera3D;

            if (this.lodDirty)
            {
                this.lodDirty = false;
                // InitLODGroup disables every level, so the level is reset to force the chosen one
                // to be re-enabled even if its index is unchanged.
                this.currentLOD = -1;
                this.InitLODGroup();
            }

            if (!this.bounds.HasValue)
            {
                return;
            }

            var bounding = this.bounds.Value;
            // Moves the box to world space with the owner's world transform, which InitLODGroup
            // left out by starting from identity.
            bounding.Transform(this.transform3D.WorldTransform);

            Matrix4x4 viewProj = camera.ViewProjection;
            Vector3 center = bounding.Center;
            Vector3 extent = bounding.HalfExtent;

            // Project the size of the bounding box onto the screen
            this.currentCoverage = Math.Max(extent.X, Math.Max(extent.Y, extent.Z)) * 2;

            // Clip-space w of the box centre, taken from the fourth column of the view-projection.
            // The largest box side divided by it gives the coverage: half-extents (1, 2, 0.5) give
            // 4, and at w = 16 that is 0.25 before LODBias.
            float depth = (center.X * viewProj.M14) + (center.Y * viewProj.M24) + (center.Z * viewProj.M34) + viewProj.M44;
            this.currentCoverage /= depth;
            this.currentCoverage = Math.Abs(this.currentCoverage);
            this.currentCoverage *= this.LODBias;

            // Establish LOD
            int newLOD = -1;
            // Takes the first level whose threshold is strictly below the coverage, so thresholds
            // 0.25, 0.125, 0.005 and a coverage of 0.25 give level 1. If the coverage is below
            // every threshold, newLOD stays -1 and no level is enabled.
            for (int i = 0; i < this.LOD.Count && i < this.levels.Length; ++i)
            {
                if (this.LOD[i] < this.currentCoverage)
                {
                    newLOD = i;
                    break;
                }
            }

            // Update list of active components
            if (this.currentLOD != newLOD)
            {
                // Entries are toggled only when the level changes, and the old level is disabled
                // before the new one is enabled.
                if (this.currentLOD >= 0)
                {
                    this.levels[this.currentLOD].DisableLOD();
                }

                if (newLOD >= 0)
                {
                    this.levels[newLOD].EnableLOD();
                }

                this.currentLOD = newLOD;
            }

            // Show debug lines
            if (this.Managers.RenderManager is RenderManager renderManager && renderManager.DebugLines)
            {
                // Draws the world-space box only when the render manager is the concrete
                // RenderManager and DebugLines is on.
                renderManager.LineBatch3D.DrawBoundingBox(bounding, Color.Red);
            }
        }

        private void InitLODGroup()
        {
            var matrix = Evergine.Mathematics.Matrix4x4.Identity;
            List<LODEntry> entries = new List<LODEntry>();
            // Starting from identity keeps the bounds relative to the owner.
            this.bounds = this.InitLODGroup(this.Owner, ref matrix, entries);
            // Levels are indexed by the rank of each distinct LOD value, not by the value: entries
            // with LOD 0, 2 and 2 give index 0 and index 1, and index 1 holds both LOD 2 entries.
            this.levels = entries
                .GroupBy(l => l.LOD)
                .OrderBy(g => g.Key)
                .Select(g => new LODLevel { LOD = g.Key, Entries = g.ToArray() })
                .ToArray();

            // A threshold list is kept only when its count matches the level count. Otherwise it
            // is regenerated.
            if (this.LOD is null || this.LOD.Count != this.levels.Length)
            {
                this.LOD = new List<float>(this.levels.Length);
                for (var i = 0; i < this.levels.Length; ++i)
                {
                    this.LOD.Add(1f / (float)Math.Pow(2, i + 2)); // 1/4, 1/8, 1/16, 1/32...
                }

                if (this.levels.Length > 0)
                {
                    // For three levels this yields 0.25 and 0.125, and the last becomes 0.005, so
                    // the coarsest level stays on until coverage falls to half a percent.
                    this.LOD[this.levels.Length - 1] = 0.005f; // 0.5%
                }
            }

            for (var i = 0; i < this.levels.Length; ++i)
            {
                // Every level starts disabled, and the next pre-render enables the chosen one.
                this.levels[i].DisableLOD();
            }
        }

        /// <summary>
        /// Walks the subtree depth first, visiting an entity before its children, and appends every
        /// LODEntry to entries. It returns the merged box of their models in the starting entity's
        /// space, or null if no model in the subtree has a box.
        /// </summary>
        private BoundingBox? InitLODGroup(Entity entity, ref Matrix4x4 transform, List<LODEntry> entries)
        {
            BoundingBox? finalBounds = null;

            var entry = entity.FindComponent<LODEntry>();
            if (entry != null)
            {
                entries.Add(entry);
                foreach (var model in entry.BaseModels)
                {
                    if (model.BoundingBox.HasValue)
                    {
                        BoundingBox bbox = model.BoundingBox.Value;
                        // transform holds the local transforms accumulated from the starting
                        // entity down to this one.
                        bbox.Transform(transform);

                        if (finalBounds.HasValue)
                        {
                            finalBounds = BoundingBox.CreateMerged(finalBounds.Value, bbox);
                        }
                        else
                        {
                            finalBounds = bbox;
                        }
                    }
                }
            }

            foreach (var child in entity.ChildEntities)
            {
                var childTransform3D = child.FindComponent<Transform3D>();
                var childMatrix = transform;

                if (childTransform3D != null)
                {
                    // The child's local matrix is multiplied before the ancestors' matrix, so it
                    // is applied first. A child without a Transform3D reuses its parent's matrix
                    // unchanged.
                    childMatrix = childTransform3D.LocalTransform * childMatrix;
                }

                var childBounds = this.InitLODGroup(child, ref childMatrix, entries);
                if (childBounds.HasValue)
                {
                    if (finalBounds.HasValue)
                    {
                        finalBounds = BoundingBox.CreateMerged(finalBounds.Value, childBounds.Value);
                    }
                    else
                    {
                        finalBounds = childBounds;
                    }
                }
            }

            return finalBounds;
        }

        /// <summary>
        /// Required on the owner, because its world transform places the bounds each frame.
        /// </summary>
        [BindComponent(isRequired: true, source: BindComponentSource.Owner)]
        private Transform3D transform3D;
    }
}
