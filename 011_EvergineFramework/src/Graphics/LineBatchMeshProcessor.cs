using Evergine.Common.Graphics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Processor of line batches: each batch is drawn alone by its own render unit.
    /// </summary>
    public class LineBatchMeshProcessor : MeshProcessor
    {
        private int renderUnitCount;
        private LineBatchRenderUnit[] renderUnits;

        /// <inheritdoc/>
        public override float Priority => 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="LineBatchMeshProcessor"/> class.
        /// </summary>
        public LineBatchMeshProcessor()
        {
            this.renderUnits = new LineBatchRenderUnit[4];
        }

        /// <inheritdoc/>
        public override void Reset()
        {
            this.renderUnitCount = 0;
        }

        /// <inheritdoc/>
        public override bool CouldRenderObject(RenderObjectInfo renderObjectInfo) => renderObjectInfo is LineBatch;

        /// <inheritdoc/>
        public override bool CouldBatch(RenderObjectInfo renderObjectInfo1, RenderObjectInfo renderObjectInfo2) => false;

        /// <inheritdoc/>
        public override RenderUnit EmitBatch(int startIndex, int elementCount, DrawContext drawContext, RenderObjectInfoAccessor renderObjectInfoAccessor)
        {
            ArrayHelpers.EnsureCapacityPo2(ref this.renderUnits, this.renderUnitCount + 1);

            var unit = this.renderUnits[this.renderUnitCount] ??= new LineBatchRenderUnit();
            unit.Info = renderObjectInfoAccessor(startIndex) as LineBatch;
            this.renderUnitCount++;

            return unit;
        }
    }
}
