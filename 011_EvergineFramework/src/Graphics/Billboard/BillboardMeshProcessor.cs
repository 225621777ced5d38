/*
 * Packs billboard sprites into per-instance records so that one shared quad can be drawn
 * instanced. EmitBatch is called with a range of billboards to draw together. On its first call it
 * sets up the material, the quad buffers and the instance storage. It then appends one record per
 * billboard to unmanaged memory, fills a slot in Batches with the range, texture, sampler and
 * pipeline, and returns that slot's BillboardRenderUnit. Collect then copies every record written
 * since the last Reset into the GPU instancing buffer in one block. Reset rewinds the write
 * pointer and the counters, so the next pass reuses the same memory and slots.
 */
namespace Evergine.Framework.Graphics.Billboard
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Evergine.Common.Collections;
    using Evergine.Common.Graphics;
    using Evergine.Common.Helpers;
    using Evergine.Framework.Graphics.Effects;
    using Evergine.Framework.Graphics.Materials;
    using Evergine.Framework.Services;
    using Evergine.Mathematics;

    public class BillboardMeshProcessor : MeshProcessor
    {
        private const int DefaultBillboardCapacity = 512;
        private const int DefaultBatchCapacity = 32;

        /// <summary>
        /// Sign multipliers for X and Y, indexed by the integer value of a billboard's FlipMode:
        /// index 0 keeps both signs, 1 negates X, 2 negates Y and 3 negates both.
        /// </summary>
        private readonly Vector2[] BillboardEffectsVectors;
        private bool isInitialized = false;
        internal BillboardMaterial BillboardMaterial;

        private MaterialPassResources passResources;

        private int textureSlotIdx;
        private int samplerSlotIdx;

        /// <summary>
        /// Unmanaged staging block holding BillboardCapacity records; EmitBatch writes into it and
        /// Collect copies its first BillboardCount records to the GPU.
        /// </summary>
        private IntPtr data;
        /// <summary>
        /// Start of data seen as typed records; Reset moves currentDataPtr back here.
        /// </summary>
        private unsafe BillboardInstancingData* beginDataBtr;
        /// <summary>
        /// Next free record, kept equal to beginDataBtr + BillboardCount, which
        /// CheckBillboardCapacity restores after moving the block.
        /// </summary>
        private unsafe BillboardInstancingData* currentDataPtr;

        /// <summary>
        /// Record capacity of both data and BillboardInstancingBuffer; the two are always resized
        /// together.
        /// </summary>
        private int BillboardCapacity;
        /// <summary>
        /// Records written since the last Reset, counted across all batches.
        /// </summary>
        private int BillboardCount;

        /// <summary>
        /// Slots of Batches used since the last Reset; slots past this count keep their render
        /// units for reuse.
        /// </summary>
        private int batchCount;
        internal BillboardSetting[] Batches;
        internal Mesh Mesh;
        internal VertexBuffer BillboardInstancingBuffer;

        /// <summary>
        /// Stored once so that GetResourceSet passes the same delegate on every call instead of
        /// converting the method group again.
        /// </summary>
        private Func<int, Tuple<DrawContext, Texture, SamplerState>, ResourceSet> createBillboardResourceSet;

        //// Vertex buffers
        private VertexBuffer positionVertexBuffer;

        //// Index buffers
        private IndexBuffer indexBuffer;

        // Cache for resource set and pipelines
        private readonly Dictionary<int, MaterialPassResourceSet> resourceSetManagers;
        /// <summary>
        /// Pipelines keyed by the sum that EmitBatch computes from the render layer, the draw
        /// context and the output description.
        /// </summary>
        private readonly Dictionary<int, GraphicsPipelineState> pipelineStates;
        /// <summary>
        /// Resource sets keyed by the hash that GetResourceSet builds from the draw context,
        /// texture and sampler.
        /// </summary>
        private readonly SimpleCache<int, ResourceSet> resourceSetCache;

        internal MaterialResourceSetters materialReourceSetters;

        /// <inheritdoc/>
        public override float Priority => 6.0f;

        /// <summary>
        /// Set by BillboardMaterialStateChanged so that the next EmitBatch builds a new pipeline
        /// even when one is already cached under the same key.
        /// </summary>
        private bool isPipelineDirty = true;

        public BillboardMeshProcessor()
        {
            this.createBillboardResourceSet = this.CreateBillboardResourceSet;
            this.Batches = new BillboardSetting[BillboardMeshProcessor.DefaultBatchCapacity];

            this.pipelineStates = new Dictionary<int, GraphicsPipelineState>();
            this.resourceSetManagers = new Dictionary<int, MaterialPassResourceSet>();
            this.resourceSetCache = new SimpleCache<int, ResourceSet>()
            {
                Expiration = 5000,
            }; // 5 seconds

            this.BillboardEffectsVectors = new[]
            {
                new Vector2(1f, 1f),
                new Vector2(-1f, 1f),
                new Vector2(1f, -1f),
                new Vector2(-1f, -1f),
            };
        }

        /// <inheritdoc/>
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Runs on the first EmitBatch rather than in Initialize. It finds which layout slots hold
        /// the texture and the sampler so that CreateBillboardResourceSet can replace them. The
        /// quad buffers are built before CheckBillboardCapacity because the Mesh it creates takes
        /// positionVertexBuffer and indexBuffer.
        /// </summary>
        private void LazyInitialization()
        {
            this.BillboardMaterial = this.CreateMaterial();
            this.passResources = this.BillboardMaterial.GetMaterialPassResources("Default");
            ResourceLayout materialLayout = this.passResources.ResourceSet.Description.Layout;
            this.textureSlotIdx = Array.FindIndex<LayoutElementDescription>(materialLayout.Description.Elements, e => e.Type == ResourceType.Texture);
            this.samplerSlotIdx = Array.FindIndex<LayoutElementDescription>(materialLayout.Description.Elements, e => e.Type == ResourceType.Sampler);
            this.materialReourceSetters = new MaterialResourceSetters();
            this.passResources.UpdateMaterialSetters(this.materialReourceSetters, true, true);
            this.CreateBillboardBuffers();
            this.CheckBillboardCapacity(BillboardMeshProcessor.DefaultBillboardCapacity);
        }

        /// <summary>
        /// Only flags the pipeline; the rebuild waits for the next EmitBatch.
        /// </summary>
        private void BillboardMaterialStateChanged(object sender, EventArgs e)
        {
            this.isPipelineDirty = true;
        }

        /// <inheritdoc/>
        public override bool CouldRenderObject(RenderObjectInfo renderObjectInfo)
        {
            return renderObjectInfo is BillboardInfo;
        }

        /// <summary>
        /// Two billboards can share a batch only if they use the same Texture and Sampler
        /// instances, because EmitBatch draws the whole batch with the first element's texture and
        /// sampler; any other object type never batches.
        /// </summary>
        public override bool CouldBatch(RenderObjectInfo objectInfo1, RenderObjectInfo objectInfo2)
        {
            if (objectInfo1 is BillboardInfo billboard1 &&
                objectInfo2 is BillboardInfo billboard2)
            {
                if (billboard1.Texture == billboard2.Texture &&
                    billboard1.Sampler == billboard2.Sampler)
                {
                    return true;
                }
            }

            return false;
        }

        /// <inheritdoc/>
        public override unsafe void Reset()
        {
            // Only rewinds; the unmanaged block, the GPU buffer and the Batches slots with their
            // render units are all kept for the next pass.
            this.currentDataPtr = this.beginDataBtr;
            this.BillboardCount = 0;
            this.batchCount = 0;
        }

        /// <inheritdoc/>
        public override unsafe RenderUnit EmitBatch(int startIndex, int batchElementCount, DrawContext drawContext, RenderObjectInfoAccessor renderObjectInfoAccessor)
        {
            if (!this.isInitialized)
            {
                this.LazyInitialization();
                this.isInitialized = true;
            }

            // The camera axes and eye position are needed below, so any other kind of draw context
            // gets no render unit.
            var renderManager = drawContext as CameraDrawContext;
            if (renderManager is null)
            {
                return default;
            }

            // Registers the material pass once per draw context; CreateBillboardResourceSet later
            // copies this registered resource set.
            if (!this.resourceSetManagers.TryGetValue(drawContext.ID, out var effectContextResourceManager))
            {
                effectContextResourceManager = drawContext.DrawContextResources.RegisterMaterialPass(this.passResources);
                this.resourceSetManagers.Add(drawContext.ID, effectContextResourceManager);
            }

            // Grows Batches when needed so that slot batchCount exists.
            ArrayHelpers.EnsureCapacityPo2(ref this.Batches, this.batchCount + 1);

            // Makes room for this batch's records after those already written; this may move data
            // and replace Mesh.
            this.CheckBillboardCapacity(this.BillboardCount + batchElementCount);

            ref var batch = ref this.Batches[this.batchCount];
            batch.IndexOffset = this.BillboardCount;
            batch.IndexCount = batchElementCount;

            // Each slot's render unit is created once with the slot index and reused on later
            // passes, since it reads the slot's contents at render time.
            BillboardRenderUnit batchBillboardRenderUnit = (batch.RenderUnit ??= new(this, this.batchCount));

            // The camera axes serve PointOrientation billboards and the eye position gives the
            // view ray for the others; all three are read once per batch.
            Vector3 direction = renderManager.Camera.Transform.Up;
            Vector3 cameraRightVector = renderManager.Camera.Transform.Right;
            Vector3 eyePosition = renderManager.Camera.Position;
            var index = startIndex;
            var baseScale = Vector2.One;

            // The texture, the sampler and the aspect-based scale of the first element apply to
            // the whole batch.
            var firstBillboardInfo = renderObjectInfoAccessor(startIndex) as BillboardInfo;
            batch.BillboardTexture = firstBillboardInfo.Texture;
            batch.BillboardSampler = firstBillboardInfo.Sampler;

            // Keeps the texture's aspect on a unit quad. A 256x128 texture gives ratio 2 and scale
            // (1, 0.5). A 128x256 texture gives ratio 0.5 and scale (0.5, 1).
            var spriteRatio = (float)firstBillboardInfo.Texture.Description.Width / firstBillboardInfo.Texture.Description.Height;
            if (spriteRatio > 1)
            {
                baseScale.Y = 1 / spriteRatio;
            }
            else
            {
                baseScale.X = spriteRatio;
            }

            BillboardInfo currentBillboardInfo = firstBillboardInfo;
            for (int i = 0; i < batchElementCount; i++)
            {
                currentBillboardInfo = renderObjectInfoAccessor(index) as BillboardInfo;

                currentDataPtr->Color = currentBillboardInfo.TintColor;
                currentDataPtr->Origin = currentBillboardInfo.Origin;
                currentDataPtr->FlipMode = this.BillboardEffectsVectors[(int)currentBillboardInfo.FlipMode];
                currentDataPtr->Position = currentBillboardInfo.transform.Translation;
                // The X and Y of the transform scale multiply the aspect scale; for example,
                // aspect scale (1, 0.5) with transform scale (2, 2, 1) gives (2, 1).
                currentDataPtr->Scale = baseScale * currentBillboardInfo.transform.Scale.ToVector2();

                Vector3 upVector;
                Vector3 rightVector;
                // PointOrientation uses the camera axes unchanged. Any other type keeps the sprite's
                // own Up, and its right axis is taken perpendicular to both the view ray and that
                // Up.
                if (currentBillboardInfo.BillboardType == BillboardType.PointOrientation)
                {
                    upVector = direction;
                    rightVector = cameraRightVector;
                }
                else
                {
                    upVector = currentBillboardInfo.transform.Up;
                    Vector3 viewVector = currentDataPtr->Position - eyePosition;
                    Vector3.Cross(ref viewVector, ref upVector, out rightVector);
                    upVector.Normalize();
                    rightVector.Normalize();
                }

                // Turns both axes by Rotation radians within their own plane. With a rotation of
                // π/2, sin is 1 and cos is 0, so up becomes the old right and right becomes the
                // negated old up.
                if (currentBillboardInfo.Rotation != 0.0f)
                {
                    float sinRotation = (float)Math.Sin(currentBillboardInfo.Rotation);
                    float cosRotation = (float)Math.Cos(currentBillboardInfo.Rotation);
                    Vector3 oldUpVector = upVector;

                    upVector.X = (oldUpVector.X * cosRotation) + (rightVector.X * sinRotation);
                    upVector.Y = (oldUpVector.Y * cosRotation) + (rightVector.Y * sinRotation);
                    upVector.Z = (oldUpVector.Z * cosRotation) + (rightVector.Z * sinRotation);

                    rightVector.X = -(oldUpVector.X * sinRotation) + (rightVector.X * cosRotation);
                    rightVector.Y = -(oldUpVector.Y * sinRotation) + (rightVector.Y * cosRotation);
                    rightVector.Z = -(oldUpVector.Z * sinRotation) + (rightVector.Z * cosRotation);
                }

                currentDataPtr->UpVector = upVector;
                currentDataPtr->RightVector = rightVector;

                // Advancing the pointer and BillboardCount together keeps currentDataPtr equal to
                // beginDataBtr + BillboardCount.
                this.currentDataPtr++;
                index++;
                this.BillboardCount++;
            }

            // The pipeline outputs must match the framebuffer actually drawn to, which is the
            // intermediate one when the frame buffer has one associated.
            var frameBuffer = drawContext.FrameBuffer.IntermediateBufferAssociated ? drawContext.IntermediateFrameBuffer : drawContext.FrameBuffer;
            // The key adds the render layer's hash, the draw context ID and the output hash; the
            // render layer comes from the last billboard in the batch.
            var pipelineStateId = currentBillboardInfo.RenderLayer.GetHashCode() + drawContext.ID + frameBuffer.OutputDescription.CachedHashCode;
            // On a cache hit, TryGetValue writes the pipeline straight into the batch slot. On a
            // miss, or when the pipeline is flagged dirty, a new one is built from the layer's
            // render state and the material pass's shaders and layout.
            if (this.isPipelineDirty || !this.pipelineStates.TryGetValue(pipelineStateId, out batch.PipelineState))
            {
                this.isPipelineDirty = false;
                var pipelineDescription = new GraphicsPipelineDescription()
                {
                    InputLayouts = this.Mesh.InputLayouts,
                    PrimitiveTopology = PrimitiveTopology.TriangleList,
                    RenderStates = currentBillboardInfo.RenderLayer.RenderState,
                    ResourceLayouts = new[] { this.passResources.ResourceLayout },
                    Shaders = this.passResources.EffectTechnique.ShaderStateDescription as GraphicsShaderStateDescription,
                    Outputs = frameBuffer.OutputDescription,
                };

                var newPipelineState = GraphicsContext.Factory.CreateGraphicsPipeline(ref pipelineDescription);
                this.pipelineStates.Add(pipelineStateId, newPipelineState);
                batch.PipelineState = newPipelineState;
            }

            // Counted only after the slot is complete, so the next EmitBatch fills the following
            // slot.
            this.batchCount++;

            return batch.RenderUnit;
        }

        /// <summary>
        /// Called from BillboardRenderUnit.Collect. The key starts as the draw context ID, and each
        /// texture or sampler present multiplies it by 397 and XORs in its hash. A key already in
        /// the cache returns the existing set; otherwise CreateBillboardResourceSet builds one.
        /// </summary>
        public ResourceSet GetResourceSet(DrawContext drawContext, Texture billboardTexture, SamplerState billboardSampler)
        {
            // A null sampler falls back to the texture's own sampler.
            if (billboardSampler is null)
            {
                billboardSampler = billboardTexture.Sampler;
            }

            // Calculate the unique key.
            int key = 0;
            key = (key * 397) ^ drawContext.ID;
            if (billboardTexture != null)
            {
                key = (key * 397) ^ billboardTexture.GetHashCode();
            }

            if (billboardSampler != null)
            {
                key = (key * 397) ^ billboardSampler.GetHashCode();
            }

            // Look for cached key value.
            return this.resourceSetCache.GetOrAdd(key, new Tuple<DrawContext, Texture, SamplerState>(drawContext, billboardTexture, billboardSampler), this.createBillboardResourceSet);
        }

        /// <inheritdoc/>
        public override unsafe void Collect()
        {
            base.Collect();

            this.resourceSetCache.CheckConsistency();

            // Nothing was emitted since Reset, so the GPU buffer is left untouched.
            if (this.BillboardCount == 0)
            {
                return;
            }

            unsafe
            {
                // Copies only the records written, not the whole capacity; for example, 40
                // billboards copy 40 strides of bytes.
                var vertexBufferSize = BillboardInstancingData.VertexFormat.Stride * (uint)this.BillboardCount;
                // Maps the dynamic instancing buffer for writing; it is unmapped right after the
                // copy.
                var mappedResource = GraphicsContext.MapMemory(this.BillboardInstancingBuffer.Buffer, MapMode.Write, 0);
                Unsafe.CopyBlock((void*)mappedResource.Data, this.data.ToPointer(), vertexBufferSize);

                GraphicsContext.UnmapMemory(this.BillboardInstancingBuffer.Buffer, 0);
            }
        }

        /// <summary>
        /// Loads the billboard effect through the AssetsService from the application container and
        /// wraps it in a BillboardMaterial.
        /// </summary>
        protected BillboardMaterial CreateMaterial()
        {
            Effect effect = Application.Current.Container.Resolve<AssetsService>().Load<Effect>(DefaultResourcesIDs.BillboardEffectID);
            return new BillboardMaterial(effect);
        }

        /// <summary>
        /// When the instancing buffer exists, frees data and the GPU buffer and sets both record
        /// pointers to null.
        /// </summary>
        private unsafe void DeleteInstancingBuffers()
        {
            if (this.BillboardInstancingBuffer != null)
            {
                // CheckBillboardCapacity sets data to IntPtr.Zero before calling here, so in that
                // case this frees nothing and the old block survives to be copied.
                System.Runtime.InteropServices.Marshal.FreeHGlobal(this.data);
                this.BillboardInstancingBuffer.Buffer.Dispose();
                this.BillboardInstancingBuffer.Dispose();
                this.BillboardInstancingBuffer = null;
                this.beginDataBtr = this.currentDataPtr = (BillboardInstancingData*)0;
            }

            this.BillboardInstancingBuffer?.Dispose();
            this.BillboardInstancingBuffer = null;
        }

        /// <summary>
        /// Builds the shared quad drawn once per instance. It has four Float4 corners whose XY span
        /// 0 to 1 and whose ZW hold (X, 1 - Y), plus six 16-bit indices forming two triangles,
        /// 0-2-1 and 0-3-2.
        /// </summary>
        private void CreateBillboardBuffers()
        {
            var vertexBuffer = new Vector4[]
            {
                new Vector4(0, 0, 0, 1),
                new Vector4(1, 0, 1, 1),
                new Vector4(1, 1, 1, 0),
                new Vector4(0, 1, 0, 0),
            };

            var vertexBufferDescription = new BufferDescription((uint)(Unsafe.SizeOf<Vector4>() * vertexBuffer.Length), BufferFlags.VertexBuffer, ResourceUsage.Default);
            LayoutDescription vertexLayout = new LayoutDescription().Add(new ElementDescription(ElementFormat.Float4, ElementSemanticType.Position));

            var vertexResource = GraphicsContext.Factory.CreateBuffer(vertexBuffer, ref vertexBufferDescription);

            this.positionVertexBuffer = new VertexBuffer(vertexResource, vertexLayout);

            var indices = new ushort[6] { 0, 2, 1, 0, 3, 2 };
            var indexBufferDescription = new BufferDescription((uint)(indices.Length * Unsafe.SizeOf<ushort>()), BufferFlags.IndexBuffer, ResourceUsage.Default);
            var indexResource = GraphicsContext.Factory.CreateBuffer(indices, ref indexBufferDescription);

            this.indexBuffer = new IndexBuffer(indexResource, IndexFormat.UInt16, 0, -1);
        }

        /// <summary>
        /// Grows to exactly the requested count and never shrinks. For example, with capacity 512,
        /// 500 records already written and a batch of 20, it asks for 520. It then recreates the
        /// GPU buffer and Mesh at 520 records, copies the first 500 records into the new block and
        /// points currentDataPtr at record 500.
        /// </summary>
        private unsafe void CheckBillboardCapacity(int capacity)
        {
            if (this.BillboardCapacity < capacity)
            {
                var previousData = this.data;
                // Detached so that DeleteInstancingBuffers does not free the old block, which is
                // copied from and freed below.
                this.data = IntPtr.Zero;
                this.DeleteInstancingBuffers();

                this.BillboardCapacity = capacity;

                var bufferDescription = new BufferDescription(
                    (uint)(Unsafe.SizeOf<BillboardInstancingData>() * this.BillboardCapacity),
                    BufferFlags.VertexBuffer,
                    ResourceUsage.Dynamic,
                    ResourceCpuAccess.Write);

                var buffer = GraphicsContext.Factory.CreateBuffer(ref bufferDescription);
                this.BillboardInstancingBuffer = new VertexBuffer(buffer, BillboardInstancingData.VertexFormat);

                // A new Mesh is built around the new instancing buffer; stream 0 is the quad and
                // stream 1 the instances, matching the render unit's two offsets.
                this.Mesh = new Mesh(
                    new VertexBuffer[]
                    {
                        this.positionVertexBuffer,
                        this.BillboardInstancingBuffer,
                    },
                    this.indexBuffer, PrimitiveTopology.TriangleList);

                this.data = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)bufferDescription.SizeInBytes);
                this.beginDataBtr = (BillboardInstancingData*)this.data;
                if (previousData != IntPtr.Zero)
                {
                    Unsafe.CopyBlock(this.data.ToPointer(), previousData.ToPointer(), (uint)(Unsafe.SizeOf<BillboardInstancingData>() * this.BillboardCount));
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(previousData);
                }

                this.currentDataPtr = this.beginDataBtr + this.BillboardCount;
            }
        }

        /// <summary>
        /// Starts from the resource set registered for this draw context in EmitBatch and replaces
        /// only the texture and sampler slots found in LazyInitialization. Returns null when the
        /// draw context was never registered.
        /// </summary>
        private ResourceSet CreateBillboardResourceSet(int resourceSetId, Tuple<DrawContext, Texture, SamplerState> billboardContext)
        {
            DrawContext drawContext = billboardContext.Item1;
            Texture billboardTexture = billboardContext.Item2;
            SamplerState billboardSampler = billboardContext.Item3;
            if (this.resourceSetManagers.TryGetValue(drawContext.ID, out var materialResourceSet))
            {
                var previousResourceDesc = materialResourceSet.ResourceSet.Description;
                var resourceSetDesc = new ResourceSetDescription()
                {
                    Layout = previousResourceDesc.Layout,
                    Resources = new GraphicsResource[previousResourceDesc.Resources.Length],
                };
                // The resources go into a new array, so the registered set's description stays
                // unchanged.
                Array.Copy(previousResourceDesc.Resources, resourceSetDesc.Resources, previousResourceDesc.Resources.Length);

                resourceSetDesc.Resources[this.textureSlotIdx] = billboardTexture;
                resourceSetDesc.Resources[this.samplerSlotIdx] = billboardSampler;
                return GraphicsContext.Factory.CreateResourceSet(ref resourceSetDesc);
            }

            return null;
        }

        /// <inheritdoc/>
        protected override void Destroy()
        {
            // The material and buffers exist only after LazyInitialization, so a processor that
            // never emitted releases nothing here.
            if (this.isInitialized)
            {
                this.BillboardMaterial.Material.MaterialStateChanged -= this.BillboardMaterialStateChanged;
                this.BillboardMaterial.Dispose();

                this.positionVertexBuffer.Buffer?.Dispose();
                this.positionVertexBuffer?.Dispose();
                this.positionVertexBuffer = null;

                this.DeleteInstancingBuffers();
            }

            base.Destroy();
        }
    }
}
