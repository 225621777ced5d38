using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;

namespace SplatRender.Render
{
    /// <summary>
    /// Gaussian Splatting Mesh processor.
    /// </summary>
    public class GSMeshProcessor : MeshProcessor
    {
        /// <summary>
        /// The default world transform count.
        /// </summary>
        private const int DefaultWorldTransformCount = 32;

        /// <summary>
        /// The render unit count.
        /// </summary>
        private int renderUnitCount;

        /// <summary>
        /// The render units.
        /// </summary>
        private GSRenderUnit[] renderUnits;

        /// <inheritdoc />
        public override float Priority => 7f;

        /// <summary>
        /// Initializes a new instance of the <see cref="GSMeshProcessor"/> class.
        /// </summary>
        public GSMeshProcessor()
        {
            // Starts with room for 32 units; EmitBatch grows the array to the next power of two
            // when more render objects are emitted in one pass.
            this.renderUnits = new GSRenderUnit[DefaultWorldTransformCount];
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Resets all internal data.
        /// </summary>
        public override void Reset()
        {
            // Only the count is reset, so unit instances stay in the array and are reused by
            // EmitBatch on the next pass instead of being reallocated.
            this.renderUnitCount = 0;
        }

        /// <summary>
        /// Check if could render object using the specific mesh processor instance.
        /// </summary>
        /// <param name="renderObjectInfo">The render object info instance.</param>
        /// <returns>
        /// Returns true if the mesh processor can handle and process the render object.
        /// </returns>
        public override bool CouldRenderObject(RenderObjectInfo renderObjectInfo)
        {
            // Only GSRenderInfo objects are handled, which lets GSRenderUnit raise OnPostRender
            // after drawing.
            return renderObjectInfo is GSRenderInfo;
        }

        /// <summary>
        /// Check if two objects could be batched to process.
        /// </summary>
        /// <param name="objectInfo1">The render object info instance 1.</param>
        /// <param name="objectInfo2">The render object info instance 2.</param>
        /// <returns>
        /// Returns true if the two instances could be batched to render.
        /// </returns>
        /// <remarks>Gaussian Splatting cannot use batching.</remarks>
        public override bool CouldBatch(RenderObjectInfo objectInfo1, RenderObjectInfo objectInfo2)
        {
            // Returning false keeps every splat object in its own unit, so EmitBatch always
            // receives a single element at startIndex.
            return false;
        }

        /// <summary>
        /// Emits a batch using specific start and count.
        /// </summary>
        /// <param name="startIndex">The batch start index.</param>
        /// <param name="elementCount">The batch count.</param>
        /// <param name="drawContext">The current draw context.</param>
        /// <param name="renderObjectInfoAccessor">RenderObjectInfo accessor.</param>
        /// <returns>A disposable <see cref="RenderUnit"/>.</returns>
        public override RenderUnit EmitBatch(int startIndex, int elementCount, DrawContext drawContext, RenderObjectInfoAccessor renderObjectInfoAccessor)
        {
            // Gaussian splatting does not use batching

            // Prepare for rendering
            ArrayHelpers.EnsureCapacityPo2(ref this.renderUnits, this.renderUnitCount + 1);

            // A slot below the array length may hold a unit from a previous pass; it is reused and
            // only its Info is replaced.
            var renderUnit = this.renderUnits[this.renderUnitCount];
            if (renderUnit == null)
            {
                renderUnit = new GSRenderUnit();
                this.renderUnits[this.renderUnitCount] = renderUnit;
            }

            // The cast yields null for any other info type, but CouldRenderObject only admits
            // GSRenderInfo, so Info is set here.
            renderUnit.Info = renderObjectInfoAccessor(startIndex) as GSRenderInfo;
            this.renderUnitCount++;

            return renderUnit;
        }

        /// <summary>
        /// Destroys this instance.
        /// </summary>
        protected override void Destroy()
        {
            // After Destroy the array is null, so EmitBatch must not be called again on this
            // instance.
            this.renderUnits = null;
        }
    }
}
