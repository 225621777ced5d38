/*
 * Collects line segments as pairs of position and colour vertices in a growable unmanaged block,
 * which is also the source data for a dynamic GPU vertex buffer. DrawLine writes through a cursor
 * pointer and doubles the block when it is full. Collect keeps one material resource entry for
 * each draw context and marks their pipelines dirty after a layer or material change. It then
 * records the byte length and element count to draw, and optionally rewinds for the next frame.
 * Destroy frees the unmanaged block and the GPU buffer together.
 */
using Evergine.Common.Graphics;
using Evergine.Common.Graphics.VertexFormats;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Render Object used as batch for lines. This class is in charge to batch drawing process for lines.
    /// The user can call the Reset method after we render the lines to start batching again without the previous lines.
    /// </summary>
    public abstract class LineBatch : RenderObjectInfo
    {
        /// <summary>
        /// Initial capacity counted in vertices, not bytes; 64 vertices hold 32 lines.
        /// </summary>
        private const uint DefaultVertexBufferSize = 64;

        private readonly GraphicsContext graphicsContext;

        /// <summary>
        /// Unmanaged block from AllocHGlobal holding the vertices; it is replaced whenever the
        /// capacity grows.
        /// </summary>
        internal IntPtr Data;

        /// <summary>
        /// Start of Data and the write cursor; the cursor always sits vertexCount vertices past the
        /// start.
        /// </summary>
        protected unsafe VertexPositionColor* beginDataBtr;
        protected unsafe VertexPositionColor* currentDataPtr;
        /// <summary>
        /// Vertices written since the last Reset; it grows by 2 with each line, so it stays even.
        /// </summary>
        protected uint vertexCount;
        protected uint capacity;

        private Mesh mesh;
        /// <summary>
        /// Bytes of vertex data to draw, computed in Collect as vertexCount times the vertex
        /// stride.
        /// </summary>
        internal uint CopyLength;
        internal bool Dirty;
        private RenderLayerDescription renderLayerDescription;
        private Material lineBatchMaterial;

        /// <summary>
        /// One cache entry for each draw context ID, created the first time that context collects
        /// this batch.
        /// </summary>
        internal Dictionary<int, MaterialResourcesCacheEntry> MaterialResources;

        public int LineBatchOrderBias;

        public Mesh Mesh
        {
            get
            {
                return this.mesh;
            }
        }

        public override InputLayouts InputLayouts
        {
            get
            {
                return this.mesh.InputLayouts;
            }
        }

        public override PrimitiveTopology PrimitiveTopology
        {
            get
            {
                return this.mesh.PrimitiveTopology;
            }
        }

        public override Material Material
        {
            get
            {
                return this.lineBatchMaterial;
            }
        }

        public override int RenderStateOrder
        {
            get { return this.renderLayerDescription.Order; }
        }

        public override uint MaterialID
        {
            // Uses this instance's own hash, so each batch is its own material group.
            get { return (uint)this.GetHashCode(); }
        }

        public override uint InputLayoutID
        {
            get { return this.mesh.InputLayoutHash; }
        }

        public override SortMode SortMode
        {
            get { return this.renderLayerDescription.SortMode; }
        }

        public override int OrderBias
        {
            get { return this.LineBatchOrderBias; }
        }

        /// <summary>
        /// Starts true so the first Collect marks the pipelines of the cached entries dirty.
        /// </summary>
        private bool isPipelineDirty = true;

        public override bool IsReady
        {
            get
            {
                if (this.renderLayerDescription == null)
                {
                    Trace.TraceError($"{nameof(LineBatch)} is not ready to draw because its {nameof(this.RenderLayerDescription)} is null");
                    return false;
                }

                return true;
            }
        }

        public RenderLayerDescription RenderLayerDescription
        {
            get
            {
                return this.renderLayerDescription;
            }

            set
            {
                this.renderLayerDescription = value;
                // A new layer changes the pipeline, so each cached entry is rebuilt on the next
                // Collect; the material also gets the new layer.
                this.isPipelineDirty = true;

                if (this.lineBatchMaterial != null)
                {
                    this.lineBatchMaterial.LayerDescription = value;
                }
            }
        }

        internal Material LineBatchMaterial
        {
            get
            {
                return this.lineBatchMaterial;
            }

            set
            {
                // Assigning the same material does nothing, which avoids a needless pipeline
                // rebuild.
                if (this.lineBatchMaterial != value)
                {
                    this.lineBatchMaterial = value;
                    this.isPipelineDirty = true;

                    if (this.lineBatchMaterial != null)
                    {
                        this.lineBatchMaterial.LayerDescription = this.renderLayerDescription;
                    }
                }
            }
        }

        /// <summary>
        /// When true, Collect rewinds the batch after capturing the counts, so each frame draws
        /// only the lines added since the last Collect.
        /// </summary>
        public bool ResetAfterRender = true;

        public LineBatch(GraphicsContext graphicsContext, RenderLayerDescription renderLayerDescription)
        {
            this.graphicsContext = graphicsContext ?? throw new ArgumentNullException(nameof(graphicsContext));
            // Going through the property sets isPipelineDirty; no material is set yet, so none is
            // updated.
            this.RenderLayerDescription = renderLayerDescription;

            this.RefreshBufferCapacity(DefaultVertexBufferSize);

            // Stays disabled until the first DrawLine, so an empty batch is not drawn.
            this.IsEnabled = false;

            this.MaterialResources = new Dictionary<int, MaterialResourcesCacheEntry>();
        }

        public override void Collect(DrawContext drawContext)
        {
            if (!this.MaterialResources.TryGetValue(drawContext.ID, out MaterialResourcesCacheEntry materialResourcesCacheEntry))
            {
                materialResourcesCacheEntry = new MaterialResourcesCacheEntry(drawContext, this);
                this.MaterialResources.Add(drawContext.ID, materialResourcesCacheEntry);
            }

            // The dirty flag applies to every cached context, not only the one collecting now, and
            // is cleared once all have been marked.
            if (this.isPipelineDirty)
            {
                foreach (var instanceResource in this.MaterialResources.Values)
                {
                    instanceResource.MakePipelineDirty();
                }

                this.isPipelineDirty = false;
            }

            materialResourcesCacheEntry.Collect(drawContext.FrameCount);

            if (this.Dirty)
            {
                // The counts are captured before Reset so this frame still draws the lines.
                // Example: 3 lines give 6 vertices, so CopyLength is 6 times the stride and
                // ElementCount is 6.
                this.CopyLength = this.vertexCount * VertexPositionColor.VertexFormat.Stride;
                this.mesh.ElementCount = (int)this.vertexCount;

                if (this.ResetAfterRender)
                {
                    this.Reset();
                }
            }
        }

        public unsafe void Reset()
        {
            // Only rewinds the cursor and count; the old vertex bytes stay in memory and are
            // overwritten by later lines.
            this.currentDataPtr = this.beginDataBtr;
            this.vertexCount = 0;
            this.IsEnabled = false;
        }

        public void DrawLine(Vector3 start, Vector3 end, Color color)
        {
            this.DrawLine(ref start, ref end, ref color);
        }

        public void DrawLine(ref Line line)
        {
            this.DrawLine(ref line.StartPoint, ref line.EndPoint, ref line.Color);
        }

        public unsafe void DrawLine(ref Vector3 startPoint, ref Vector3 endPoint, ref Color color)
        {
            // The check runs before both vertices are written. Capacity starts at 64 and doubles,
            // and the count stays even, so room for two vertices is guaranteed: at 62 the line
            // fits and the count reaches 64; the next call grows the block to 128.
            if (this.vertexCount == this.capacity)
            {
                this.RefreshBufferCapacity(this.capacity * 2);
            }

            this.IsEnabled = true;
            this.Dirty = true;

            this.currentDataPtr->Position = startPoint;
            this.currentDataPtr->Color = color;
            this.currentDataPtr++;

            this.currentDataPtr->Position = endPoint;
            this.currentDataPtr->Color = color;
            this.currentDataPtr++;

            this.vertexCount += 2;
        }

        protected override void RefreshBoundingBox()
        {
        }

        protected unsafe void RefreshBufferCapacity(uint newCapacity)
        {
            // The old block and capacity are saved before the fields are overwritten, because they
            // are needed for the copy and the free.
            IntPtr prevBuffer = this.Data;
            uint prevCapacity = this.capacity;

            this.capacity = newCapacity;

            int sizeVertex = Unsafe.SizeOf<VertexPositionColor>();
            var bufferSize = (uint)(sizeVertex * this.capacity);
            var bufferDescription = new BufferDescription(bufferSize, BufferFlags.VertexBuffer, ResourceUsage.Dynamic, ResourceCpuAccess.Write);

            this.Data = Marshal.AllocHGlobal((int)bufferSize);
            this.beginDataBtr = (VertexPositionColor*)this.Data;
            // Places the cursor after the vertices already written, so drawing continues where it
            // stopped after growing.
            this.currentDataPtr = (VertexPositionColor*)((long)this.beginDataBtr + (this.vertexCount * sizeVertex));

            if (prevBuffer != IntPtr.Zero)
            {
                //// Copy previous data
                var copyLength = (uint)(sizeVertex * prevCapacity);
                // Copies the whole previous capacity, so the new capacity must not be smaller than
                // the old one.
                Unsafe.CopyBlock(this.Data.ToPointer(), prevBuffer.ToPointer(), copyLength);

                //// Free memory and destroy GPU resources
                Marshal.FreeHGlobal(prevBuffer);
                // The old GPU buffer is tied to the freed block, so it is disposed and a new one
                // is created for the new block below.
                this.mesh.VertexBuffers[0].Buffer.Dispose();
                this.mesh.VertexBuffers[0].Dispose();
                this.mesh.VertexBuffers[0] = null;
            }

            var vertexBuffer = new VertexBuffer(this.graphicsContext.Factory.CreateBuffer(ref bufferDescription), VertexPositionColor.VertexFormat, 0, (int)bufferSize, this.Data);

            // A new mesh wraps the new buffer, so InputLayouts, PrimitiveTopology and
            // InputLayoutID reflect the latest allocation.
            this.mesh = new Mesh(new VertexBuffer[] { vertexBuffer }, PrimitiveTopology.LineList, (int)prevCapacity, 0);
        }

        protected override void Destroy()
        {
            if (this.lineBatchMaterial != null)
            {
                // Detaches the layer from the material before the buffers are freed.
                this.lineBatchMaterial.LayerDescription = null;
            }

            this.DeleteBuffer();
        }

        private unsafe void DeleteBuffer()
        {
            // The check on Data makes a second call do nothing instead of freeing the block twice.
            if (this.Data != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this.Data);
                this.Data = IntPtr.Zero;

                this.mesh.VertexBuffers[0].Buffer.Dispose();
                this.mesh.VertexBuffers[0].Dispose();
                this.mesh.VertexBuffers[0] = null;

                this.beginDataBtr = this.currentDataPtr = null;
            }
        }
    }
}
