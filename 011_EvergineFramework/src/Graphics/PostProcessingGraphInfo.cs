using Evergine.Common.Graphics;
using Evergine.Framework.Physics3D;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Render object of a post-processing graph. A global graph has culling disabled; a local one is
    /// culled by its box collider.
    /// </summary>
    public class PostProcessingGraphInfo : RenderObjectInfo
    {
        /// <summary>
        /// The graph to run.
        /// </summary>
        public PostProcessingGraph Graph;

        /// <summary>
        /// Order of this graph among the others of the view.
        /// </summary>
        public int LayerOrder;

        /// <summary>
        /// Box collider that bounds a local graph, or null.
        /// </summary>
        public BoxCollider3D Collider3D;

        /// <inheritdoc/>
        public override Material Material => null;

        /// <inheritdoc/>
        public override InputLayouts InputLayouts => null;

        /// <inheritdoc/>
        public override PrimitiveTopology PrimitiveTopology => default;

        /// <inheritdoc/>
        public override bool IsReady => this.Graph != null;

        /// <inheritdoc/>
        public override int RenderStateOrder => this.LayerOrder;

        /// <inheritdoc/>
        public override int OrderBias => 0;

        /// <inheritdoc/>
        public override uint MaterialID => 0;

        /// <inheritdoc/>
        public override uint InputLayoutID => 0;

        /// <inheritdoc/>
        public override SortMode SortMode => SortMode.None;

        /// <inheritdoc/>
        public override void Collect(DrawContext drawContext)
        {
        }

        /// <inheritdoc/>
        public override void MakeDirty()
        {
            base.MakeDirty();
            this.isBoundingBoxDirty = true;
        }

        /// <inheritdoc/>
        protected override void RefreshBoundingBox()
        {
            if (this.Collider3D == null)
            {
                this.boundingBox = null;
                return;
            }

            Vector3 half = this.Collider3D.Size * 0.5f;
            this.boundingBox = Mathematics.BoundingBox.Transform(new BoundingBox(-half, half), this.transform);
        }

        /// <inheritdoc/>
        protected override void Destroy()
        {
        }
    }
}
