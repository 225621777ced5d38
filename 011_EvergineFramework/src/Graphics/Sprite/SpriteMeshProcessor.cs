/*
 * Groups SpriteInfo objects that share a texture and sampler into instanced draws of one quad.
 * Each frame Reset rewinds the write cursor. EmitBatch appends one SpriteInstancingData per sprite
 * to a native staging block and records the batch's sprite range, texture, sampler and a cached
 * pipeline in Batches. Collect then copies the written bytes into the GPU instancing buffer, and
 * SpriteBatchRenderUnit reads the same Batches entries and Mesh to bind and draw. The material,
 * buffers and staging block are created on the first EmitBatch, and they are reallocated when a
 * frame needs more sprites than fit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Materials;
using Evergine.Framework;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Evergine.Framework.Services;
using Evergine.Framework.Graphics.Effects;
using Evergine.Mathematics;
using Evergine.Framework.Graphics.Sprite;
using Evergine.Common.Collections;

namespace Evergine.Framework.Graphics.Sprite
{
    public class SpriteMeshProcessor : MeshProcessor
    {
        /// <summary>
        /// Initial staging and GPU capacity in sprites; later growth sets the capacity to exactly
        /// the requested count.
        /// </summary>
        private const int DefaultSpriteCapacity = 512;
        /// <summary>
        /// Initial Batches length; EmitBatch grows it with EnsureCapacityPo2.
        /// </summary>
        private const int DefaultBatchCapacity = 32;

        /// <summary>
        /// Indexed by (int)spriteInfo.FlipMode: index 0 keeps both axes, 1 negates X, 2 negates Y
        /// and 3 negates both, so FlipMode values must stay within 0 to 3.
        /// </summary>
        private readonly Vector2[] SpriteEffectsVectors = new Vector2[]
        {
            new Vector2(1.0f, 1.0f),
            new Vector2(-1.0f, 1.0f),
            new Vector2(1.0f, -1.0f),
            new Vector2(-1.0f, -1.0f),
        };

        /// <summary>
        /// Set after LazyInitialization in EmitBatch; Destroy only touches the material when it is
        /// set.
        /// </summary>
        private bool isInitialized;

        // Resource set info
        private int textureSlotIdx;
        /// <summary>
        /// Positions of the texture and sampler entries in the pass's resource layout;
        /// Array.FindIndex yields -1 when no such entry exists.
        /// </summary>
        private int samplerSlotIdx;

        // Shared Resources
        internal SpriteBatchMaterial SpriteMaterial;

        private MaterialPassResources passResources;

        // Buffer mapping data
        unsafe private void* data;
        /// <summary>
        /// beginDataBtr marks the start of the staging block at data, and currentDataPtr is the
        /// next record to write; all three point into the same allocation.
        /// </summary>
        unsafe private SpriteInstancingData* beginDataBtr;
        unsafe private SpriteInstancingData* currentDataPtr;

        // Instancing Renderer
        private int spriteCapacity;
        /// <summary>
        /// Sprites written since the last Reset; it is also the instance index where the next batch
        /// starts.
        /// </summary>
        private int spriteCount;
        private int batchCount;
        /// <summary>
        /// Entries persist across frames so each slot keeps its render unit; batchCount marks how
        /// many are valid this frame.
        /// </summary>
        internal SpriteBatchSetting[] Batches;

        internal VertexBuffer SpriteInstancingBuffer;
        /// <summary>
        /// Combines the quad position buffer and the instancing buffer; it is replaced whenever
        /// capacity grows, and render units read it again at each Render.
        /// </summary>
        internal Mesh Mesh;

        private VertexBuffer positionVertexBuffer;
        private IndexBuffer indexBuffer;

        /// <summary>
        /// Keyed by drawContext.ID; it holds the pass resources registered once per draw context,
        /// whose resource set description seeds each sprite resource set.
        /// </summary>
        private Dictionary<int, MaterialPassResourceSet> materialPassResourceSets;
        /// <summary>
        /// Keyed by the sum built in EmitBatch from render layer, draw context and output
        /// description hashes.
        /// </summary>
        private Dictionary<int, GraphicsPipelineState> pipelineStates;
        private SimpleCache<int, ResourceSet> resourceSetCache;
        internal MaterialResourceSetters materialResourceSetters;
        /// <summary>
        /// Stored once in the constructor so GetOrAdd receives the same delegate instance instead
        /// of converting the method group on each call.
        /// </summary>
        private Func<int, Tuple<DrawContext, Texture, SamplerState>, ResourceSet> createSpriteResourceSet;

        public override float Priority => 6;

        /// <summary>
        /// Starts true so the first EmitBatch builds a pipeline; SpriteMaterialStateChanged sets it
        /// again to force a rebuild.
        /// </summary>
        bool isPipelineDirty = true;
        public SpriteMeshProcessor()
        {
            this.createSpriteResourceSet = this.CreateSpriteResourceSet;

            this.Batches = new SpriteBatchSetting[DefaultBatchCapacity];
            this.materialPassResourceSets = new Dictionary<int, MaterialPassResourceSet>();
            this.pipelineStates = new Dictionary<int, GraphicsPipelineState>();
            this.resourceSetCache = new SimpleCache<int, ResourceSet>()
            {
                Expiration = 5000
            };
        }

        /// <summary>
        /// GPU resources are not created here; they wait for the first EmitBatch.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// CreateSpriteBuffers must run before CheckSpriteCapacity because the Mesh built there
        /// needs the quad position and index buffers.
        /// </summary>
        private void LazyInitialization()
        {
            this.SpriteMaterial = this.CreateMaterial();

            this.passResources = this.SpriteMaterial.GetMaterialPassResources("Default", false);

            // Update resource set info
            var layout = passResources.ResourceSet.Description.Layout;

            // The texture and sampler slot indices are found once here and reused by
            // CreateSpriteResourceSet to replace those entries.
            this.textureSlotIdx = Array.FindIndex(layout.Description.Elements, e => e.Type == ResourceType.Texture);
            this.samplerSlotIdx = Array.FindIndex(layout.Description.Elements, e => e.Type == ResourceType.Sampler);

            // Any material state change marks the pipeline dirty so the next EmitBatch builds a
            // new pipeline state.
            this.SpriteMaterial.Material.MaterialStateChanged += this.SpriteMaterialStateChanged;

            this.materialResourceSetters = new MaterialResourceSetters();
            this.passResources.UpdateMaterialSetters(this.materialResourceSetters, true, true);

            this.CreateSpriteBuffers();

            this.CheckSpriteCapacity(DefaultSpriteCapacity);
        }

        private void SpriteMaterialStateChanged(object sender, EventArgs e)
        {
            this.isPipelineDirty = true;
        }

        public override bool CouldRenderObject(RenderObjectInfo renderObjectInfo)
        {
            return renderObjectInfo is SpriteInfo;
        }

        /// <summary>
        /// Sprites batch together only when texture and sampler compare equal with ==, because a
        /// batch is drawn with one resource set built from the texture and sampler of its last
        /// sprite.
        /// </summary>
        public override bool CouldBatch(RenderObjectInfo objectInfo1, RenderObjectInfo objectInfo2)
        {
            if (objectInfo1 is SpriteInfo spriteInfo1 &&
                objectInfo2 is SpriteInfo spriteInfo2 &&
                spriteInfo1.SpriteTexture == spriteInfo2.SpriteTexture &&
                spriteInfo1.Sampler == spriteInfo2.Sampler)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the cursor and counters rewind; staged bytes and Batches entries are left in place
        /// and are overwritten by the next EmitBatch calls.
        /// </summary>
        public unsafe override void Reset()
        {
            this.currentDataPtr = this.beginDataBtr;
            this.spriteCount = 0;
            this.batchCount = 0;
        }

        /// <summary>
        /// Expects batchElementCount to be at least one, since the last sprite supplies the batch's
        /// texture, sampler and render layer after the loop.
        /// </summary>
        public unsafe override RenderUnit EmitBatch(int startIndex, int batchElementCount, DrawContext drawContext, RenderObjectInfoAccessor renderObjectInfoAccessor)
        {
            if (!this.isInitialized)
            {
                this.LazyInitialization();
                this.isInitialized = true;
            }

            // Register resources required by the shader
            if (!this.materialPassResourceSets.TryGetValue(drawContext.ID, out MaterialPassResourceSet drawContextInfo))
            {
                // Registration happens once per draw context; later calls reuse the stored entry.
                drawContextInfo = drawContext.DrawContextResources.RegisterMaterialPass(this.passResources);
                this.materialPassResourceSets.Add(drawContext.ID, drawContextInfo);
            }

            // Update batch list with this batch
            ArrayHelpers.EnsureCapacityPo2(ref this.Batches, this.batchCount + 1);
            // Must run before the batch pointer and writes, because growing the buffer replaces
            // the staging memory and moves currentDataPtr.
            this.CheckSpriteCapacity(this.spriteCount + batchElementCount);

            // Emit data to the instancing buffer of this batch
            ref SpriteBatchSetting batchSettings = ref this.Batches[this.batchCount];
            // Example: after earlier batches wrote 10 sprites, a batch of 4 gets IndexOffset 10
            // and IndexCount 4 and fills records 10 to 13.
            batchSettings.IndexOffset = this.spriteCount;
            batchSettings.IndexCount = batchElementCount;

            // A render unit is created only the first time this slot is used and is kept for later
            // frames.
            batchSettings.RenderUnit ??= new SpriteBatchRenderUnit(this, this.batchCount);

            SpriteInfo spriteInfo = null;
            int i = startIndex;
            for (int e = 0; e < batchElementCount; e++, i++)
            {
                // The accessor is expected to return SpriteInfo, as CouldRenderObject admits
                // nothing else to this processor.
                spriteInfo = renderObjectInfoAccessor(i) as SpriteInfo;

                // Update buffer data
                this.currentDataPtr->Color = spriteInfo.Color;
                this.currentDataPtr->Origin = spriteInfo.Origin;
                this.currentDataPtr->SourceRectangle = spriteInfo.SourceRectangle;
                this.currentDataPtr->SpriteTransform = spriteInfo.transform;
                // The Effect vector carries the flip as axis signs taken from
                // SpriteEffectsVectors.
                this.currentDataPtr->Effect = this.SpriteEffectsVectors[(int)spriteInfo.FlipMode];

                // Update texture size and slice index from sprite info
                this.currentDataPtr->TextureSize.X = spriteInfo.SpriteTexture.Description.Width;
                this.currentDataPtr->TextureSize.Y = spriteInfo.SpriteTexture.Description.Height;
                this.currentDataPtr->SliceIndex = spriteInfo.SliceIndex / spriteInfo.SpriteTexture.Description.Depth;

                // Advancing the cursor and the count together keeps currentDataPtr equal to
                // beginDataBtr + spriteCount, which CheckSpriteCapacity relies on when it copies
                // staged data.
                this.currentDataPtr++;
                this.spriteCount++;
            }

            // Update sprite texture
            batchSettings.SpriteTexture = spriteInfo.SpriteTexture;
            batchSettings.SpriteSampler = spriteInfo.Sampler;

            // The pipeline's output description must match the framebuffer actually drawn to,
            // which is the intermediate one when the target has one associated.
            var targetFrameBuffer = drawContext.FrameBuffer.IntermediateBufferAssociated ? drawContext.IntermediateFrameBuffer : drawContext.FrameBuffer;

            // Update pipeline state cache
            int pipelineHashKey = spriteInfo.RenderLayer.GetHashCode() + drawContext.ID + targetFrameBuffer.OutputDescription.CachedHashCode;
            // On a cache hit TryGetValue writes the stored pipeline straight into the batch entry;
            // a dirty flag skips the lookup result and forces creation.
            if (this.isPipelineDirty || !this.pipelineStates.TryGetValue(pipelineHashKey, out batchSettings.PipelineState))
            {
                this.isPipelineDirty = false;
                GraphicsPipelineDescription pipelineDescription = new GraphicsPipelineDescription
                {
                    InputLayouts = this.Mesh.InputLayouts,
                    PrimitiveTopology = PrimitiveTopology.TriangleList,
                    RenderStates = spriteInfo.RenderLayer.RenderState,
                    ResourceLayouts = new ResourceLayout[]
                    {
                        this.passResources.ResourceLayout
                    },
                    Shaders = this.passResources.EffectTechnique.ShaderStateDescription as GraphicsShaderStateDescription,
                    Outputs = targetFrameBuffer.OutputDescription,
                };

                var pipelineState = GraphicsContext.Factory.CreateGraphicsPipeline(ref pipelineDescription);

                // The key can already exist when a dirty flag forced a rebuild, so the entry is
                // replaced instead of added.
                if (this.pipelineStates.ContainsKey(pipelineHashKey))
                {
                    this.pipelineStates[pipelineHashKey] = pipelineState;
                }
                else
                {
                    this.pipelineStates.Add(pipelineHashKey, pipelineState);
                }

                batchSettings.PipelineState = pipelineState;
            }

            // The counter advances only after the entry is complete, so this batch occupies slot
            // batchCount - 1 from here on.
            this.batchCount++;
            return batchSettings.RenderUnit;
        }

        /// <summary>
        /// A null sampler falls back to the texture's own sampler before hashing, so both forms
        /// share one cache entry.
        /// </summary>
        public ResourceSet GetResourceSet(DrawContext drawContext, Texture spriteTexture, SamplerState spriteSampler)
        {
            if (spriteSampler == null)
            {
                spriteSampler = spriteTexture.Sampler;
            }

            // Resource set HashCode
            int hashKey = 0;
            unchecked
            {
                // The hash chain starts from zero, so the first step yields the draw context ID
                // itself; with ID 3, hashKey becomes 3 and the texture hash is then mixed into 3 *
                // 397.
                hashKey = (hashKey * 397) ^ drawContext.ID;

                if (spriteTexture != null)
                {
                    hashKey = (hashKey * 397) ^ spriteTexture.GetHashCode();
                }

                if (spriteSampler != null)
                {
                    hashKey = (hashKey * 397) ^ spriteSampler.GetHashCode();
                }
            }

            var context = new Tuple<DrawContext, Texture, SamplerState>(drawContext, spriteTexture, spriteSampler);
            // The cache calls createSpriteResourceSet only when the key is missing, passing the
            // key and the tuple.
            return this.resourceSetCache.GetOrAdd(hashKey, context, this.createSpriteResourceSet);
        }

        /// <summary>
        /// Returns null when no pass resources are registered for the draw context, which EmitBatch
        /// does before any batch for that context is drawn.
        /// </summary>
        private ResourceSet CreateSpriteResourceSet(int resourceSetId, Tuple<DrawContext, Texture, SamplerState> spriteContext)
        {
            DrawContext drawContext = spriteContext.Item1;
            Texture spriteTexture = spriteContext.Item2;
            SamplerState spriteSampler = spriteContext.Item3;

            if (this.materialPassResourceSets.TryGetValue(drawContext.ID, out MaterialPassResourceSet materialPassResource))
            {
                var resourceDescription = materialPassResource.ResourceSet.Description;

                var descriptionCopy = new ResourceSetDescription()
                {
                    Layout = resourceDescription.Layout,
                    Resources = new GraphicsResource[resourceDescription.Resources.Length]
                };

                // The registered description is copied so replacing the texture and sampler
                // entries leaves the shared description unchanged.
                Array.Copy(resourceDescription.Resources, descriptionCopy.Resources, resourceDescription.Resources.Length);
                descriptionCopy.Resources[this.textureSlotIdx] = spriteTexture;
                descriptionCopy.Resources[this.samplerSlotIdx] = spriteSampler;

                return GraphicsContext.Factory.CreateResourceSet(ref descriptionCopy);
            }

            return null;
        }

        public unsafe override void Collect()
        {
            base.Collect();

            // With no sprites written this frame the buffer is not mapped at all.
            if (this.spriteCount == 0)
            {
                return;
            }

            // Only the bytes written this frame are uploaded; for example, 3 sprites copy 3 *
            // Stride bytes.
            int vertexDataSize = this.spriteCount * (int)SpriteInstancingData.VertexFormat.Stride;
            int copySize = vertexDataSize;

            // Write-only mapping fits the buffer's dynamic usage with CPU write access set in
            // CheckSpriteCapacity.
            var mappedMemory = GraphicsContext.MapMemory(this.SpriteInstancingBuffer.Buffer, MapMode.Write);
            Unsafe.CopyBlock(mappedMemory.Data.ToPointer(), this.data, (uint)copySize);
            GraphicsContext.UnmapMemory(this.SpriteInstancingBuffer.Buffer);
        }

        protected unsafe SpriteBatchMaterial CreateMaterial()
        {
            var effect = Application.Current.Container.Resolve<AssetsService>().Load<Effect>(DefaultResourcesIDs.SpriteBatchEffectID);

            return new SpriteBatchMaterial(effect);
        }

        /// <summary>
        /// Releases the staging block and the GPU instancing buffer together and nulls every
        /// pointer into the block.
        /// </summary>
        private unsafe void DeleteInstancingBuffers()
        {
            if (this.SpriteInstancingBuffer != null)
            {
                // When called from CheckSpriteCapacity, data is already null, so FreeHGlobal
                // receives zero and does nothing; the old block is copied and freed there instead.
                Marshal.FreeHGlobal(new IntPtr(this.data));
                this.SpriteInstancingBuffer.Buffer.Dispose();
                this.SpriteInstancingBuffer.Dispose();
                this.SpriteInstancingBuffer = null;
                this.data = this.beginDataBtr = this.currentDataPtr = null;
            }
        }

        private unsafe void CreateSpriteBuffers()
        {
            // A unit quad from (0,0) to (1,1); per-instance data positions and sizes it in the
            // shader.
            var vertexPositions = new Vector4[]
            {
                new Vector4(0, 0, 0, 1.0f), // Top Left Corner
                new Vector4(1, 0, 0, 1.0f), // Top Right Corner
                new Vector4(1, 1, 0, 1.0f), // Bottom Right Corner
                new Vector4(0, 1, 0, 1.0f), // Bottom Left Corner
            };

            // Four Vector4 positions of 16 bytes each give 64 bytes.
            var sizeInBytes = (uint)(Unsafe.SizeOf<Vector4>() * vertexPositions.Length);
            var description = new BufferDescription(sizeInBytes, BufferFlags.VertexBuffer, ResourceUsage.Default);

            LayoutDescription vertexLayout = new LayoutDescription(VertexStepFunction.PerVertexData, 0)
                .Add(new ElementDescription(
                    ElementFormat.Float4,
                    ElementSemanticType.Position));

            var buffer = GraphicsContext.Factory.CreateBuffer(vertexPositions, ref description);
            this.positionVertexBuffer = new VertexBuffer(buffer, vertexLayout);

            int indexBufferSize = 6;

            // Six 16-bit indices give 12 bytes, which matches the UInt16 format bound in
            // SpriteBatchRenderUnit.
            int indexSizeInBytes = indexBufferSize * Unsafe.SizeOf<ushort>();

            // create an index buffer for the quad
            ushort[] indices = new ushort[]
            {
                0, 1, 2,
                2, 3, 0
            };

            var indexBufferDescription = new BufferDescription((uint)indexSizeInBytes, BufferFlags.IndexBuffer, ResourceUsage.Default);

            buffer = GraphicsContext.Factory.CreateBuffer(indices, ref indexBufferDescription);

            this.indexBuffer = new IndexBuffer(buffer);
        }

        /// <summary>
        /// Grows to exactly the requested count. Example: with capacity 512 and 500 sprites
        /// written, a batch of 30 asks for 530, so a new 530-record buffer and Mesh are made, 500
        /// records are copied over and the cursor lands on record 500.
        /// </summary>
        private unsafe void CheckSpriteCapacity(int capacity)
        {
            if (this.spriteCapacity >= capacity)
            {
                return;
            }

            // Existing staged data is kept aside and copied into the new staging block, so
            // growth during a frame keeps sprites already written for earlier batches.
            var previousData = this.data;
            this.data = null;
            this.DeleteInstancingBuffers();

            this.spriteCapacity = capacity;

            var sizeInBytes = (uint)Unsafe.SizeOf<SpriteInstancingData>() * (uint)this.spriteCapacity;

            // Dynamic usage with CPU write access lets Collect map and overwrite the buffer each
            // frame.
            var description = new BufferDescription(sizeInBytes, BufferFlags.VertexBuffer, ResourceUsage.Dynamic, ResourceCpuAccess.Write);
            var buffer = GraphicsContext.Factory.CreateBuffer(ref description);
            this.SpriteInstancingBuffer = new VertexBuffer(buffer, SpriteInstancingData.VertexFormat);

            // A new Mesh is needed because it references the instancing buffer that was just
            // replaced.
            this.Mesh = new Mesh(
                new VertexBuffer[] { this.positionVertexBuffer, this.SpriteInstancingBuffer },
                this.indexBuffer,
                PrimitiveTopology.TriangleList);

            this.data = Marshal.AllocHGlobal((int)sizeInBytes).ToPointer();
            this.beginDataBtr = (SpriteInstancingData*)this.data;
            this.currentDataPtr = this.beginDataBtr;

            // previousData is null on the first allocation, so there is nothing to carry over and
            // the cursor stays at the start.
            if (previousData != null)
            {
                Unsafe.CopyBlock(this.data, previousData, (uint)(Unsafe.SizeOf<SpriteInstancingData>() * this.spriteCount));
                Marshal.FreeHGlobal(new IntPtr(previousData));
                this.currentDataPtr = this.beginDataBtr + this.spriteCount;
            }
        }

        /// <summary>
        /// The material is only unhooked and disposed when LazyInitialization has run, since it is
        /// created there.
        /// </summary>
        protected override void Destroy()
        {
            if (this.isInitialized)
            {
                this.SpriteMaterial.Material.MaterialStateChanged -= this.SpriteMaterialStateChanged;
                this.SpriteMaterial.Dispose();
            }

            base.Destroy();
        }
    }
}
