/*
 * Renders each mesh on its own, with no instancing or batching. CouldBatch always refuses, so each
 * EmitBatch call gets a single object. Render units come from a pooled array, and Reset rewinds
 * the count so existing units are reused rather than reallocated.
 */
namespace Evergine.Framework.Graphics.Instancing
{
    using Evergine.Common.Graphics;

    /// <summary>
    /// The default instancing processor. This processor doesn't do any instance rendering or batching.
    /// </summary>
    public class DefaultMeshProcessor : MeshProcessor
    {
        /// <summary>
        /// Starting pool size; the array grows on demand.
        /// </summary>
        private const int DefaultWorldTransformCount = 32;
        private int renderUnitCount;
        private MeshRenderUnit[] renderUnits;

        /// <inheritdoc/>
        public override float Priority => 3;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultMeshProcessor"/> class.
        /// </summary>
        public DefaultMeshProcessor()
        {
            this.renderUnits = new MeshRenderUnit[DefaultWorldTransformCount];
        }

        /// <inheritdoc />
        public override void Reset()
        {
            // Units past the count stay allocated for reuse by later EmitBatch calls.
            this.renderUnitCount = 0;
        }

        /// <inheritdoc />
        public override bool CouldRenderObject(RenderObjectInfo renderObjectInfo)
        {
            return renderObjectInfo is RenderMeshInfo;
        }

        /// <inheritdoc />
        public override bool CouldBatch(RenderObjectInfo objectInfo1, RenderObjectInfo objectInfo2)
        {
            return false;
        }

        /// <inheritdoc/>
        public override RenderUnit EmitBatch(int startIndex, int elementCount, DrawContext drawContext, RenderObjectInfoAccessor renderObjectInfoAccessor)
        {
            // Makes room for slot renderUnitCount before it is read, so the pool can grow beyond
            // 32.
            ArrayHelpers.EnsureCapacityPo2(ref this.renderUnits, this.renderUnitCount + 1);

            var meshUnit = this.renderUnits[this.renderUnitCount];
            if (meshUnit == null)
            {
                // There is no incremental factor
                meshUnit = new MeshRenderUnit(1);
                this.renderUnits[this.renderUnitCount] = meshUnit;
            }

            // Only startIndex is read, because batches never contain more than one object.
            meshUnit.Info = renderObjectInfoAccessor(startIndex) as RenderMeshInfo;

            this.renderUnitCount++;

            return meshUnit;
        }

        /// <inheritdoc />
        protected override void Destroy()
        {
            // Releases the pool; EmitBatch must not be called afterwards.
            this.renderUnits = null;
        }
    }
}
