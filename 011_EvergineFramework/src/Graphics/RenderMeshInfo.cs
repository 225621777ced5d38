/*
 * Holds a mesh, a material and an extra pre-transform as one render object, keeping material
 * resources per draw context id. Collect creates a context's entry on first use. After MakeDirty
 * it also marks the pipelines of every context's entry dirty once. Changing the material or
 * destroying the object disposes all entries.
 */
using System.Collections.Generic;
using Evergine.Common.Graphics;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Render object of a mesh drawn with a material. Material resources are kept per draw context.
    /// </summary>
    public class RenderMeshInfo : RenderObjectInfo
    {
        private Material material;
        /// <summary>
        /// Starts true, so the first Collect marks the pipelines of the entries present at that
        /// point.
        /// </summary>
        private bool isPipelineDirty = true;

        /// <summary>
        /// Material resources per draw context id.
        /// </summary>
        internal Dictionary<int, MaterialResourcesCacheEntry> MaterialResources;

        /// <summary>
        /// The mesh to draw.
        /// </summary>
        public Mesh Mesh;

        /// <summary>
        /// Order bias added to the material's one.
        /// </summary>
        public int MeshOrderBias;

        /// <summary>
        /// Uses an identity pre-transform, so only the object's transform places the mesh.
        /// </summary>
        public RenderMeshInfo(Mesh mesh, Material material)
            : this(mesh, material, Matrix4x4.Identity)
        {
        }

        public RenderMeshInfo(Mesh mesh, Material material, Matrix4x4 preTransform)
        {
            this.Mesh = mesh;
            this.material = material;
            this.PreTransform = preTransform;
            this.MaterialResources = new Dictionary<int, MaterialResourcesCacheEntry>();
        }

        /// <inheritdoc/>
        public override Material Material => this.material;

        /// <inheritdoc/>
        public override InputLayouts InputLayouts => this.Mesh.InputLayouts;

        /// <inheritdoc/>
        public override PrimitiveTopology PrimitiveTopology => this.Mesh.PrimitiveTopology;

        /// <inheritdoc/>
        public override bool IsReady => this.Mesh != null && this.material?.Effect != null && this.material.LayerDescription != null;

        /// <inheritdoc/>
        public override int RenderStateOrder => this.material.LayerDescription.Order;

        /// <inheritdoc/>
        public override int OrderBias => this.material.OrderBias + this.MeshOrderBias;

        /// <inheritdoc/>
        public override uint MaterialID => (uint)this.material.GetHashCode();

        /// <inheritdoc/>
        public override uint InputLayoutID => this.Mesh.InputLayoutHash;

        /// <inheritdoc/>
        public override SortMode SortMode => this.material.LayerDescription.SortMode;

        /// <summary>
        /// Changes the material; the cached resources of every draw context are rebuilt.
        /// </summary>
        /// <param name="material">The new material.</param>
        public void SetMaterial(Material material)
        {
            // Setting the same material does nothing, so cached resources survive.
            if (this.material != material)
            {
                this.material = material;
                // Resources built for the old material are disposed; each context rebuilds its
                // entry on its next Collect.
                this.ClearMaterialResources();
                this.MakeDirty();
            }
        }

        /// <inheritdoc/>
        public override void Collect(DrawContext drawContext)
        {
            // Entries are created lazily, one for each draw context that collects this object.
            if (!this.MaterialResources.TryGetValue(drawContext.ID, out MaterialResourcesCacheEntry entry))
            {
                entry = new MaterialResourcesCacheEntry(drawContext, this);
                this.MaterialResources.Add(drawContext.ID, entry);
            }

            if (this.isPipelineDirty)
            {
                // Every context's entry is marked, not just the one collecting, because the flag
                // is cleared right after.
                foreach (var instanceResource in this.MaterialResources.Values)
                {
                    instanceResource.MakePipelineDirty();
                }

                this.isPipelineDirty = false;
            }

            // The frame count is passed through to the entry.
            entry.Collect(drawContext.FrameCount);
        }

        /// <inheritdoc/>
        public override void MakeDirty()
        {
            base.MakeDirty();
            this.isPipelineDirty = true;
        }

        /// <inheritdoc/>
        protected override void RefreshBoundingBox()
        {
            // When the mesh is null or has no box, the bounding box is null.
            if (this.Mesh?.BoundingBox is BoundingBox meshBox)
            {
                // The world box combines the pre-transform with the object's transform.
                Matrix4x4 world = this.preTransform * this.transform;
                this.boundingBox = Mathematics.BoundingBox.Transform(meshBox, world);
            }
            else
            {
                this.boundingBox = null;
            }
        }

        /// <inheritdoc/>
        protected override void Destroy()
        {
            this.ClearMaterialResources();
        }

        /// <summary>
        /// Shared by SetMaterial and Destroy: disposes every entry and empties the dictionary so
        /// later collects start fresh.
        /// </summary>
        private void ClearMaterialResources()
        {
            foreach (var entry in this.MaterialResources.Values)
            {
                entry.Dispose();
            }

            this.MaterialResources.Clear();
        }
    }
}
