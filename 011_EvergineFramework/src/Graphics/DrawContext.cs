using Evergine.Common.Collections;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Graphics.Sorting;
using Evergine.Framework.Managers;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// DrawContext abstraction (Direct 3D 12, Metal, ...)
    /// </summary>
    public abstract class DrawContext : DisposableObject
    {
        /// <summary>
        /// Draw context event handler
        /// </summary>
        /// <param name="drawContext">The draw context</param>
        /// <param name="commandBuffer">The command buffer</param>
        public delegate void DrawContextEventHandler(DrawContext drawContext, CommandBuffer commandBuffer);

        /// <summary>
        /// Draw context pass event handler
        /// </summary>
        /// <param name="drawContext">The draw context</param>
        /// <param name="commandBuffer">The command buffer</param>
        /// <param name="passId">The pass id</param>
        public delegate void DrawContextPassEventHandler(DrawContext drawContext, CommandBuffer commandBuffer, int passId);

        /// <summary>
        /// Shader directive names added by GetAdditionalDirectives when IsMultiview is set; which
        /// of the two is chosen depends on MultiviewStrategy.
        /// </summary>
        private const string MULTIVIEW_RTI = "MULTIVIEW_RTI";
        private const string MULTIVIEW_VI = "MULTIVIEW_VI";

        /// <summary>
        /// Gamma correction in Shader.
        /// </summary>
        public const string GAMMA_COLORSPACE = "GAMMA_COLORSPACE";

        /// <summary>
        /// Shadow filter directives chosen in RefreshAdditionalDirectives from
        /// ShadowMapProvider.ShadowFilter; the default branch adds SHADOWFILTER2, whose value is
        /// "SHADOW_FILTER_OFF".
        /// </summary>
        private const string SHADOWFILTER2 = "SHADOW_FILTER_OFF";
        private const string SHADOWFILTER3 = "SHADOWFILTER3";
        private const string SHADOWFILTER5 = "SHADOWFILTER5";
        private const string SHADOWFILTER7 = "SHADOWFILTER7";

        /// <summary>
        /// Elapsed time
        /// </summary>
        public TimeSpan ElapsedTime;

        /// <summary>
        /// Total time
        /// </summary>
        public TimeSpan TotalTime;

        /// <summary>
        /// Total frames
        /// </summary>
        public long FrameCount;

        /// <summary>
        /// The RenderPipeline
        /// </summary>
        protected readonly RenderPipeline RenderPipeline;

        /// <summary>
        /// The RenderPath
        /// </summary>
        public readonly RenderPath RenderPath;

        /// <summary>
        /// The culling result (valid for the current frame).
        /// </summary>
        public readonly CullingResult CullingResult;

        /// <summary>
        /// The sorted keys from last culling
        /// </summary>
        internal SortKey[] sortKeys = new SortKey[0];

        /// <summary>
        /// Array with the visible mesh lists.
        /// </summary>
        private RenderObjectSource[] meshSources;

        private readonly SortingMesh sortingMesh;
        protected readonly MultiviewStrategy MultiviewStrategy;
        /// <summary>
        /// One index list per render pass, each holding indices into Batches; the array length is
        /// fixed at passCount by the constructor.
        /// </summary>
        internal readonly FastList<int>[] BatchesIndicesPerPass;
        internal readonly FastList<RenderBatch> Batches;
        internal readonly FastList<RenderUnit> RenderUnits;
        /// <summary>
        /// Delegate that maps a sorted position to its visible mesh; it reads sortKeys, so it is
        /// valid only after SortObjects in the current frame.
        /// </summary>
        internal MeshProcessor.RenderObjectInfoAccessor MeshAccessor;

        internal Viewport[] FramebufferViewports;
        internal Rectangle[] FramebufferScissors;
        internal Viewport[] IntermediateViewports;
        internal Rectangle[] IntermediateScissors;
        protected int passCount;
        public EngineShaderParameters EffectAutoParamSource;
        private string[] additionalEffectDirectives = null;
        protected int drawContextGeneration = 0;

        public bool ForceBlitAlphaBlending;

        /// <summary>
        /// Reused every PrepareBatchesForPass call to avoid per-frame allocation; both lists are
        /// cleared before they are filled.
        /// </summary>
        private List<Evergine.Common.Graphics.Buffer.Barrier> bufferBarriers = new List<Evergine.Common.Graphics.Buffer.Barrier>();
        private List<Texture.Barrier> textureBarriers = new List<Texture.Barrier>();

        /// <summary>
        /// Gets the render manager associated.
        /// </summary>
        /// <value>
        /// The type of the render.
        /// </value>
        public RenderManager RenderManager
        {
            // Yields null when the render path's manager is not a RenderManager; the constructor
            // dereferences this, so construction needs a RenderManager.
            get { return this.RenderPath.RenderManager as RenderManager; }
        }

        /// <summary>
        /// Draw Context ID
        /// </summary>
        public readonly int ID;

        /// <summary>
        /// The draw context resources.
        /// </summary>
        public DrawContextResources DrawContextResources;

        /// <summary>
        /// Gets or sets the associated framebuffer.
        /// </summary>
        /// <value>
        /// The framebuffer.
        /// </value>
        public FrameBuffer FrameBuffer { get; set; }

        /// <summary>
        /// Gets the high resolution intermediate framebuffer (used after render)
        /// </summary>
        /// <value>
        /// The framebuffer.
        /// </value>
        public FrameBuffer HighResolutionIntermediateFrameBuffer { get; protected set; }

        /// <summary>
        /// Gets the low resolution intermediate framebuffer (used if super resolution enabled)
        /// </summary>
        /// <value>
        /// The framebuffer.
        /// </value>
        public FrameBuffer LowResolutionIntermediateFrameBuffer { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether the super resolution is enabled or not.
        /// </summary>
        public bool SuperResolutionEnabled { get; set; }

        /// <summary>
        /// Gets or sets the super resolution scale factor.
        /// </summary>
        public float SuperResolutionScaleFactor { get; set; }

        /// <summary>
        /// Gets the associated intermediate framebuffer.
        /// </summary>
        /// <value>The framebuffer.</value>
        public FrameBuffer IntermediateFrameBuffer
        {
            get
            {
                return this.SuperResolutionEnabled ? this.LowResolutionIntermediateFrameBuffer : this.HighResolutionIntermediateFrameBuffer;
            }
        }

        /// <summary>
        /// Gets the render framebuffer.
        /// </summary>
        /// <value>The render framebuffer.</value>
        public FrameBuffer RenderFramebuffer
        {
            get
            {
                FrameBuffer renderFrameBuffer = null;
                if (this.FrameBuffer != null)
                {
                    // The intermediate buffer is used only when the framebuffer asks for one and
                    // one actually exists; otherwise drawing goes straight to FrameBuffer.
                    if (this.FrameBuffer.IntermediateBufferAssociated && this.IntermediateFrameBuffer != null)
                    {
                        renderFrameBuffer = this.IntermediateFrameBuffer;
                    }
                    else
                    {
                        renderFrameBuffer = this.FrameBuffer;
                    }
                }

                return renderFrameBuffer;
            }
        }

        /// <summary>
        /// Gets the DrawContext generation. Each change must update this field.
        /// This field is used to check changes in DrawContext.
        /// </summary>
        /// <value>The draw context generation.</value>
        public int DrawContextGeneration
        {
            get { return this.drawContextGeneration; }
        }

        /// <summary>
        /// Gets is multiview (mono and/or stereo) configuration.
        /// </summary>
        /// <value>
        /// True means that some shader directives are needed.
        /// </value>
        public bool IsMultiview { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether [need encode gamma in pixel shader].
        /// </summary>
        /// <value>
        /// <c>true</c> if [need encode gamma in pixel shader]; otherwise, <c>false</c>.
        /// </value>
        public bool NeedsEncodeGammaInPixelShader { get; protected set; }

        public abstract bool FilterObjects(RenderObjectInfo renderObjectInfo);

        public abstract int ViewIndex { get; }

        public abstract int ViewCount { get; }

        public abstract ClearFlags ClearFlags { get; }

        public abstract ClearValue ClearValue { get; }

        public virtual CullingSystem CullingSystem => this.RenderManager?.CullingSystem;

        /// <summary>
        /// Gets the collected BoundingFrustum from Camera
        /// </summary>
        public abstract BoundingFrustum BoundingFrustum { get; }

        /// <summary>
        /// Gets the collected View from Camera
        /// </summary>
        public abstract Matrix4x4 View { get; }

        /// <summary>
        /// Gets the collected ViewInverse from Camera
        /// </summary>
        public abstract Matrix4x4 ViewInverse { get; }

        /// <summary>
        /// Gets the collected projection from Camera
        /// </summary>
        public abstract Matrix4x4 Projection { get; }

        /// <summary>
        /// Gets the collected projection inverse from Camera
        /// </summary>
        public abstract Matrix4x4 ProjectionInverse { get; }

        /// <summary>
        /// Gets the inverse of 'ViewProjection' matrix
        /// </summary>
        public abstract Matrix4x4 ViewProjectionInverse { get; }

        /// <summary>
        /// Gets the collected projection from camera considering render plane
        /// </summary>
        public abstract Matrix4x4 RenderProjection { get; }

        /// <summary>
        /// Gets the collected projection inverse from camera considering render plane
        /// </summary>
        public abstract Matrix4x4 RenderProjectionInverse { get; }

        /// <summary>
        /// Gets the Render ViewProjection matrix
        /// </summary>
        public abstract Matrix4x4 RenderViewProjection { get; }

        /// <summary>
        /// Gets the inverse of 'RenderViewProjection' matrix
        /// </summary>
        public abstract Matrix4x4 RenderViewProjectionInverse { get; }

        /// <summary>
        /// Gets the ViewProjection for this view
        /// </summary>
        public abstract Matrix4x4 ViewProjection { get; }

        /// <summary>
        /// Gets the Position for this view
        /// </summary>
        public abstract Vector3 Position { get; }

        /// <summary>
        /// Gets the far plane value
        /// </summary>
        public abstract float FarPlane { get; }

        /// <summary>
        /// Gets the near plane value
        /// </summary>
        public abstract float NearPlane { get; }

        /// <summary>
        /// Gets the field of view
        /// </summary>
        public abstract float FieldOfView { get; }

        /// <summary>
        /// Gets the transform.
        /// </summary>
        /// <value>The transform.</value>
        public abstract Transform3D Transform { get; }

        /// <inheritdoc/>
        public abstract int MultiviewEyeCount { get; }

        /// <inheritdoc/>
        public abstract int MultiviewInstancingCount { get; }

        /// <inheritdoc/>
        public abstract Matrix4x4[] MultiviewProjection { get; }

        /// <inheritdoc/>
        public abstract Matrix4x4[] MultiviewView { get; }

        /// <inheritdoc/>
        public abstract Matrix4x4[] MultiviewViewProjection { get; }

        /// <inheritdoc/>
        public abstract Matrix4x4[] MultiviewProjectionInverse { get; }

        /// <inheritdoc/>
        public abstract Vector4[] MultiviewPosition { get; }

        /// <summary>
        /// Before render event. Return true to continue
        /// </summary>
        /// <returns>true to continue</returns>
        public abstract bool BeforeRender();

        /// <summary>
        /// Render event
        /// </summary>
        /// <param name="commandBuffer">The command buffer</param>
        public abstract void Render(CommandBuffer commandBuffer);

        /// <summary>
        /// Sets the per view engine parameters.
        /// </summary>
        protected abstract void SetPerViewEngineParameters();

        /// <summary>
        /// Gets the additional effect directives.
        /// </summary>
        /// <value>
        /// The additional effect directives.
        /// </value>
        public string[] AdditionalEffectDirectives
        {
            get { return this.additionalEffectDirectives; }
        }

        /// <summary>
        /// Occurs when texture has been processed in GPU.
        /// </summary>
        public event EventHandler OnFrameBufferProcessed;

        /// <summary>
        /// OnCollect event
        /// </summary>
        public event EventHandler OnCollect;

        /// <summary>
        /// OnPreRender event
        /// </summary>
        public event DrawContextEventHandler OnPreRender;

        /// <summary>
        /// OnPostRender event
        /// </summary>
        public event DrawContextEventHandler OnPostRender;

        /// <summary>
        /// Initializes a new instance of the <see cref="DrawContext" /> class.
        /// </summary>
        /// <param name="renderPipeline">The render pipeline.</param>
        /// <param name="renderPath">The render path.</param>
        public DrawContext(RenderPipeline renderPipeline, RenderPath renderPath)
        {
            // Assigned first so the accessor exists before any other setup; it binds to this
            // instance's sortKeys and CullingResult.
            this.MeshAccessor = this.GetCulledAndSortedMeshByIndex;
            this.RenderPath = renderPath;
            // The pass count is captured once; passes added to the render path later get no entry
            // in BatchesIndicesPerPass.
            this.passCount = renderPath.Passes.Length;
            this.RenderPipeline = renderPipeline;
            this.CullingResult = new CullingResult();

            this.SuperResolutionEnabled = false;
            // Default scale of 2, used only when SuperResolutionEnabled is later switched on.
            this.SuperResolutionScaleFactor = 2;

            this.Batches = new FastList<RenderBatch>();
            this.BatchesIndicesPerPass = new FastList<int>[this.passCount];
            for (int i = 0; i < this.passCount; i++)
            {
                this.BatchesIndicesPerPass[i] = new FastList<int>();
            }

            this.RenderUnits = new FastList<RenderUnit>();

            this.EffectAutoParamSource = new EngineShaderParameters(this);
            this.sortingMesh = this.RenderManager.SortingMesh;
            this.FramebufferViewports = new Viewport[1];
            this.FramebufferScissors = new Rectangle[1];
            this.IntermediateViewports = new Viewport[1];
            this.IntermediateScissors = new Rectangle[1];
            // The ID comes from the object hash, so two contexts can collide and the value differs
            // between runs.
            this.ID = this.GetHashCode();

            this.MultiviewStrategy = this.RenderManager.GraphicsContext.Capabilities.MultiviewStrategy;
        }

        /// <summary>
        /// Gets the pass framebuffer. By default return the intermediate buffer if it's associated.
        /// </summary>
        /// <param name="passID">The pass identifier.</param>
        /// <returns>The pass framebuffer</returns>
        public virtual FrameBuffer GetPassFramebuffer(int passID)
        {
            if (this.FrameBuffer != null)
            {
                return this.FrameBuffer.IntermediateBufferAssociated ? this.IntermediateFrameBuffer : this.FrameBuffer;
            }

            return null;
        }

        /// <summary>
        /// Collects the mesh sources.
        /// </summary>
        public virtual void CollectMeshSources()
        {
            // Resized to match the current feature count each frame, so features added or removed
            // since the last frame are reflected.
            ArrayHelpers.Resize(ref this.meshSources, this.RenderManager.RenderFeatures.Count);
            for (int i = 0; i < this.RenderManager.RenderFeatures.Count; i++)
            {
                RenderFeature renderFeature = this.RenderManager.RenderFeatures[i];
                this.meshSources[i] = renderFeature.RenderObjects;
            }
        }

        /// <summary>
        /// The time fields are copied from the pipeline clock before collection so shader
        /// parameters see this frame's values; TotalTime accumulates across frames.
        /// </summary>
        protected virtual void BeforeCollect()
        {
            this.ElapsedTime = this.RenderPipeline.Clock.ElapseTime;
            this.TotalTime += this.RenderPipeline.Clock.ElapseTime;
            this.FrameCount = this.RenderPipeline.Clock.FrameCount;
        }

        /// <summary>
        /// The order matters: camera parameters must exist before drawables and culling, culling
        /// before sorting, and sortKeys must be sorted before the render path and batching read
        /// them.
        /// </summary>
        protected virtual void Collect()
        {
            // Collect meshes
            this.CollectMeshSources();

            // FrameBufferAssociated Dependent
            this.FireOnCollect();

            // Calculate ViewProjections and all EngineShaderParameters related with the camera
            this.SetPerViewEngineParameters();

            // Process drawables
            this.ProcessDrawables();

            // Culls objects against current view frustum
            this.CullObjects();

            // Sort the objects taking into account the object distance to camera
            this.SortObjects();

            // Collect the meshes from render path
            this.RenderPath.Collect(this);

            // Calculate batches
            this.CollectBatches();
        }

        /// <summary>
        /// Find all read/write resources and inserts the GPU barriers
        /// </summary>
        /// <param name="passId">The render pass index.</param>
        /// <param name="commandBuffer">The command buffer to record the barriers</param>
        public void PrepareBatchesForPass(int passId, CommandBuffer commandBuffer)
        {
            // Barriers are rebuilt from scratch for each pass, and only units available in that
            // pass contribute.
            this.bufferBarriers.Clear();
            this.textureBarriers.Clear();

            for (int i = 0; i < this.Batches.Count; i++)
            {
                if (this.Batches[i].RenderUnit.PassIsAvailable(this, passId))
                {
                    this.Batches[i].RenderUnit.CollectBarriers(this, passId, this.bufferBarriers, this.textureBarriers);
                }
            }

            // The barriers are handed on as copies of the lists.
            commandBuffer.Barrier(this.bufferBarriers.ToArray(), this.textureBarriers.ToArray());
        }

        /// <summary>
        /// Renders the batches.
        /// </summary>
        /// <param name="passId">The render pass index.</param>
        /// <param name="commandBuffer">The command buffer</param>
        public void RenderBatches(int passId, CommandBuffer commandBuffer)
        {
            this.RenderBatches(passId, commandBuffer, this.BatchesIndicesPerPass[passId].Count, 0);
        }

        /// <summary>
        /// Renders the batches.
        /// </summary>
        /// <param name="passId">The render pass index.</param>
        /// <param name="commandBuffer">The command buffer.</param>
        /// <param name="count">Number of batches to render.</param>
        /// <param name="offset">Offset in batches list.</param>
        public virtual void RenderBatches(int passId, CommandBuffer commandBuffer, int count, int offset)
        {
            // The count turns into an exclusive end index clamped to the list size. For example,
            // 10 entries with count 5 and offset 8 give an end of 10, so items 8 and 9 are drawn.
            count = Math.Min(this.BatchesIndicesPerPass[passId].Count, count + offset);
            for (int i = offset; i < count; i++)
            {
                int index = this.BatchesIndicesPerPass[passId].Items[i];
                this.Batches.Items[index].Render(commandBuffer, this, passId);
            }
        }

        /// <summary>
        /// Prepare all batches
        /// </summary>
        /// <param name="commandBuffer">The command buffer to record the commands</param>
        public void PrepareBatches(CommandBuffer commandBuffer)
        {
            this.PrepareBatches(commandBuffer, this.Batches.Count, 0);
        }

        /// <summary>
        /// Prepare all batches
        /// </summary>
        /// <param name="commandBuffer">The command buffer to record the commands</param>
        /// <param name="count">Number of batches to prepare</param>
        /// <param name="offset">Offset in the batches list.</param>
        public virtual void PrepareBatches(CommandBuffer commandBuffer, int count, int offset)
        {
            // Prepare draw context resources
            this.DrawContextResources.Prepare(commandBuffer);

            // Prepare batches
            count = Math.Min(this.Batches.Count, count + offset);
            for (int i = offset; i < count; i++)
            {
                this.Batches.Items[i].Prepare(commandBuffer, this);
            }
        }

        internal RenderObjectInfo GetCulledAndSortedMeshByIndex(int idx)
        {
            // idx is a sorted position, not a VisibleMeshes index; the sort key carries the
            // original index.
            return this.CullingResult.VisibleMeshes.Items[this.sortKeys[idx].Index];
        }

        /// <summary>
        /// Processes the drawables.
        /// </summary>
        protected virtual void ProcessDrawables()
        {
            List<Drawable> drawables = this.RenderManager.Drawables;

            for (int i = 0; i < drawables.Count; i++)
            {
                Drawable drawable = drawables[i];
                if (drawable.IsActivated)
                {
                    drawable.BaseDraw(this);
                }
            }

            // Raised after all active drawables have drawn for this camera.
            this.RenderPipeline.FireOnCameraRender(this);
        }

        /// <summary>
        /// Culls against the current camera.
        /// </summary>
        protected virtual void CullObjects()
        {
            this.CullingSystem.CullObjects(this, this.meshSources, this.CullingResult.VisibleMeshes);
        }

        /// <summary>
        /// Cull lights against the current camera.
        /// </summary>
        protected virtual void CullLights()
        {
            this.CullingSystem.CullLights(this, this.RenderManager.Lights, this.CullingResult.VisibleLights);
        }

        /// <summary>
        /// Sort the visible objects against the camera render path.
        /// </summary>
        protected virtual void SortObjects()
        {
            RenderObjectSource visibleMeshes = this.CullingResult.VisibleMeshes;

            // Capacity grows to a power of two, so the array may be longer than Count; only the
            // first Count keys are filled and sorted.
            ArrayHelpers.EnsureCapacityPo2(ref this.sortKeys, visibleMeshes.Count);
            this.sortingMesh.FillSortingKeys(this, visibleMeshes, visibleMeshes.Count, 0, this.sortKeys);
            // Only the live range is sorted, which keeps stale keys past Count from mixing in.
            Array.Sort(this.sortKeys, 0, visibleMeshes.Count);
        }

        /// <summary>
        /// Collect the batches from sorted visible objects. This can dramatically improve
        /// the rendering performance.
        /// </summary>
        protected virtual void CollectBatches()
        {
            // step 0
            RenderObjectSource visibleMeshes = this.CullingResult.VisibleMeshes;
            int count = visibleMeshes.Count;
            this.Batches.Clear();

            // The per-pass lists are cleared even when nothing is visible, so no stale batch ids
            // survive.
            for (int i = 0; i < this.BatchesIndicesPerPass.Length; i++)
            {
                this.BatchesIndicesPerPass[i].Clear();
            }

            // With no visible meshes, nothing after this point runs, including CollectMaterials
            // and the feature Collect calls.
            if (count == 0)
            {
                return;
            }

            // step 1
            RenderBatch batch = default(RenderBatch);
            bool batchingInprogress = false;
            RenderObjectInfo meshA, meshB = null;
            int meshAIdx, meshBIdx;
            meshAIdx = this.sortKeys[0].Index;
            meshA = visibleMeshes.Items[meshAIdx];

            // Use the last mesh processor to optimize the first loop iteration
            MeshProcessor mp;

            // With a single mesh the pair loop does not run, so meshB must be set here for step 8
            // to emit it alone.
            if (count == 1)
            {
                // If we only have one object, meshA is all we have
                meshB = meshA;
            }

            // This bounds the processors tried. While a batch is open it is narrowed to the
            // processor that started it, so later pairs only test processors up to and including
            // that one.
            int lastMeshProcessorIdx = meshA.RenderFeature.ActiveMeshProcessorsCount - 1;

            // foreach mesh pair
            for (int idxA = 0; idxA < count - 1; idxA++)
            {
                meshBIdx = this.sortKeys[idxA + 1].Index;
                meshB = visibleMeshes.Items[meshBIdx];
                bool lastCanBatchFromMeshProcessors = false;

                for (int meshProcessorIdx = 0; meshProcessorIdx <= lastMeshProcessorIdx; meshProcessorIdx++)
                {
                    // step 3
                    mp = meshA.RenderFeature.ActiveMeshProcessors[meshProcessorIdx];
                    // Subclasses can veto a pair through CouldBatch before the processor is asked.
                    if (this.CouldBatch(meshAIdx, meshA, meshBIdx, meshB) && mp.CouldBatch(meshA, meshB))
                    {
                        // A processor earlier than the open batch's one now matches. The open run
                        // is closed at the previous mesh (idxA - 1) with its original processor,
                        // and a new run begins at idxA.
                        if (meshProcessorIdx < lastMeshProcessorIdx)
                        {
                            // step 3 ; cur < n
                            if (batchingInprogress)
                            {
                                // step 4
                                batch.EndIndex = idxA - 1;
                                batch.MeshProcessor = meshA.RenderFeature.ActiveMeshProcessors[lastMeshProcessorIdx];
                                this.EmitBatch(ref batch);
                                batchingInprogress = false;
                            }
                        }

                        // step 2
                        if (!batchingInprogress)
                        {
                            batch.TemplateRenderObjectInfo = meshA;
                            batch.StartIndex = idxA;
                            lastMeshProcessorIdx = meshProcessorIdx;
                            batchingInprogress = true;
                        }

                        lastCanBatchFromMeshProcessors = true;
                    }
                    else
                    {
                        // step 5
                        if (batchingInprogress)
                        {
                            // The run is closed only when its own processor rejects the pair.
                            // Rejections by earlier processors do not close it.
                            if (meshProcessorIdx == lastMeshProcessorIdx)
                            {
                                // step 6
                                batch.EndIndex = idxA;
                                batch.MeshProcessor =
                                    meshA.RenderFeature.ActiveMeshProcessors[lastMeshProcessorIdx];
                                this.EmitBatch(ref batch);
                                batchingInprogress = false;
                                lastCanBatchFromMeshProcessors = true;
                                // The bound resets so the next pair tries every processor again.
                                lastMeshProcessorIdx = meshA.RenderFeature.ActiveMeshProcessorsCount - 1;
                            }
                        }
                        else
                        {
                            // step 7
                            if (mp.CouldRenderObject(meshA))
                            {
                                batch.MeshProcessor = mp;
                            }
                        }
                    }
                }

                // No processor batched or closed at this pair, so meshA is emitted alone using the
                // processor from step 7, if one was found.
                if (!lastCanBatchFromMeshProcessors)
                {
                    // This mesh without MeshProcessor
                    batch.RenderUnit = null;
                    batch.TemplateRenderObjectInfo = meshA;
                    batch.StartIndex = batch.EndIndex = idxA;
                    this.EmitBatch(ref batch);
                }

                // The processor bound belongs to a feature's processor list; a feature change
                // would otherwise index the wrong list.
                if (meshA.RenderFeature != meshB.RenderFeature)
                {
                    lastMeshProcessorIdx = meshB.RenderFeature.ActiveMeshProcessorsCount - 1;
                }

                // step last
                meshA = meshB;
                meshAIdx = meshBIdx;
            }

            // step 8
            if (!batchingInprogress)
            {
                // Handles the last sorted mesh when no run is open: it is emitted alone with the
                // first processor able to render it, or dropped if none can.
                lastMeshProcessorIdx = meshB.RenderFeature.ActiveMeshProcessorsCount - 1;
                for (int meshProcessorIdx = 0; meshProcessorIdx <= lastMeshProcessorIdx; meshProcessorIdx++)
                {
                    mp = meshB.RenderFeature.ActiveMeshProcessors[meshProcessorIdx];
                    if (mp.CouldRenderObject(meshB))
                    {
                        batch.MeshProcessor = mp;
                        batch.RenderUnit = null;
                        // meshA equals meshB here, since both the single-mesh case and the last
                        // loop step make them equal.
                        batch.TemplateRenderObjectInfo = meshA;
                        batch.StartIndex = batch.EndIndex = count - 1;
                        this.EmitBatch(ref batch);
                        break;
                    }
                }
            }
            else
            {
                // Closes the open run so it includes the final sorted position.
                batch.EndIndex = count - 1;
                batch.MeshProcessor = meshA.RenderFeature.ActiveMeshProcessors[lastMeshProcessorIdx];
                this.EmitBatch(ref batch);
            }

            // Templates are collected for every batch before materials, and materials before
            // per-batch collection, which assigns batches to passes.
            for (int i = 0; i < this.Batches.Count; i++)
            {
                this.Batches.Items[i].CollectTemplate(this);
            }

            // step 9
            this.CollectMaterials();

            for (int i = 0; i < this.Batches.Count; i++)
            {
                this.CollectBatch(ref this.Batches.Items[i]);
            }

            for (int i = 0; i < this.RenderManager.RenderFeatures.Count; i++)
            {
                this.RenderManager.RenderFeatures[i].Collect();
            }
        }

        /// <summary>
        /// Returns true if two render objects could batch.
        /// </summary>
        /// <param name="idxA">mesh A index.</param>
        /// <param name="meshA">mesh A.</param>
        /// <param name="idxB">mesh B index.</param>
        /// <param name="meshB">mesh B.</param>
        /// <returns>true if both meshes could be batched.</returns>
        protected virtual bool CouldBatch(int idxA, RenderObjectInfo meshA, int idxB, RenderObjectInfo meshB)
        {
            // The base class accepts every pair; mesh processors decide compatibility.
            return true; // In DrawContext we only care caps and inputlayout
        }

        protected virtual void EmitBatch(ref RenderBatch batch)
        {
            // RenderUnit is reset so EmitBatchToProcessor starts from no unit. Only batches it
            // accepts are stored, with Id equal to their index in Batches.
            batch.RenderUnit = null; // Start with null RenderUnit
            if (batch.EmitBatchToProcessor(this))
            {
                batch.Id = this.Batches.Count;
                this.Batches.Add(batch);
            }
        }

        /// <summary>
        /// A batch can be listed under several passes; each pass's CheckBatch decides on its own.
        /// </summary>
        public virtual void CollectBatch(ref RenderBatch batch)
        {
            batch.Collect(this);
            for (int i = 0; i < this.passCount; i++)
            {
                if (this.RenderPath.Passes[i].CheckBatch(this, ref batch))
                {
                    this.BatchesIndicesPerPass[i].Add(batch.Id);
                }
            }
        }

        /// <summary>
        /// Collects the batch materials.
        /// </summary>
        protected virtual void CollectMaterials()
        {
            this.DrawContextResources.CollectView();
        }

        /// <summary>
        /// Refreshes the shader directives if needed.
        /// </summary>
        /// <returns>Flag to indicate if we need to invalidate the shader pool.</returns>
        protected bool RefreshAdditionalDirectives()
        {
            List<string> defines = this.GetAdditionalDirectives();

            // The shader pool is invalidated when the directive list differs from the previous
            // one, or on the first call when none is stored yet.
            bool invalidateShaderPool = this.additionalEffectDirectives == null || !this.additionalEffectDirectives.SequenceEqual(defines);

            if (this.RenderManager.GraphicsContext.Capabilities.IsShadowMapSupported)
            {
                ShadowMapProvider shadowMapProvider = (this.RenderManager.RenderPipeline as DefaultRenderPipeline)?.ShadowMapProvider;
                if (shadowMapProvider != null)
                {
                    // Whenever a shadow map provider exists, the pool is always invalidated and
                    // the stored directives replaced, even when nothing changed.
                    invalidateShaderPool = true;

                    switch (shadowMapProvider.ShadowFilter)
                    {
                        case ShadowMapProvider.Filter.PCF3x3:
                            defines.Add(SHADOWFILTER3);
                            break;
                        case ShadowMapProvider.Filter.PCF5x5:
                            defines.Add(SHADOWFILTER5);
                            break;
                        case ShadowMapProvider.Filter.PCF7x7:
                            defines.Add(SHADOWFILTER7);
                            break;
                        default:
                            defines.Add(SHADOWFILTER2);
                            break;
                    }
                }
            }

            if (invalidateShaderPool)
            {
                // The stored array is replaced only on invalidation, so it reflects the last
                // refresh that returned true.
                this.additionalEffectDirectives = defines.ToArray();
            }

            return invalidateShaderPool;
        }

        /// <summary>
        /// Builds the directives.
        /// </summary>
        /// <returns>Directive list.</returns>
        protected virtual List<string> GetAdditionalDirectives()
        {
            List<string> resultDefines = new List<string>();

            // Order is pipeline, then path, then multiview, then gamma; the comparison in
            // RefreshAdditionalDirectives is order-sensitive.
            List<string> pipelineDefines = this.RenderPipeline.AdditionalEffectDirectives;
            if (pipelineDefines is not null)
            {
                resultDefines.AddRange(pipelineDefines);
            }

            string[] pathDefines = this.RenderPath.AdditionalEffectDirectives;
            if (pathDefines is not null)
            {
                resultDefines.AddRange(pathDefines);
            }

            if (this.IsMultiview)
            {
                // Strategies other than the two instancing ones add no multiview directive.
                switch (this.MultiviewStrategy)
                {
                    case MultiviewStrategy.InstancingWithRenderTargetIndex:
                        resultDefines.Add(MULTIVIEW_RTI);
                        break;
                    case MultiviewStrategy.InstancingWithViewportIndex:
                        resultDefines.Add(MULTIVIEW_VI);
                        break;
                }
            }

            if (this.NeedsEncodeGammaInPixelShader)
            {
                resultDefines.Add(GAMMA_COLORSPACE);
            }

            return resultDefines;
        }

        protected override void Destroy()
        {
            this.EffectAutoParamSource?.Dispose();
            this.Batches.Clear();

            // This disposes whichever intermediate buffer the property currently selects, which
            // depends on SuperResolutionEnabled.
            this.IntermediateFrameBuffer?.Dispose();

            for (int i = 0; i < this.BatchesIndicesPerPass.Length; i++)
            {
                this.BatchesIndicesPerPass[i].Clear();
            }

            this.CullingResult.Reset();
        }

        /// <summary>
        /// This provides an automatic texture setter. The DrawContext will send
        /// textures to effect depending on the effect requested texture.
        /// </summary>
        /// <param name="textureSemantic">The texture semantic.</param>
        /// <param name="textureIndex">Index.</param>
        /// <returns>The texture.</returns>
        public virtual Texture GetTexture(Effects.Analyzer.TextureInfo.TextureSemantic textureSemantic, int textureIndex)
        {
            // The base class supplies no automatic textures; subclasses override this to feed
            // TextureSlots.
            return null;
        }

        /// <summary>
        /// Fires the on frame buffer processed.
        /// </summary>
        protected void FireOnFrameBufferProcessed()
        {
            this.OnFrameBufferProcessed?.Invoke(this, null);
        }

        /// <summary>
        /// Fires the on update.
        /// </summary>
        private void FireOnCollect()
        {
            this.OnCollect?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fires the on PreRender event.
        /// </summary>
        /// <param name="commandBuffer">The command buffer.</param>
        internal void FireOnPreRender(CommandBuffer commandBuffer)
        {
            this.OnPreRender?.Invoke(this, commandBuffer);
        }

        /// <summary>
        /// Fires the on PostRender event.
        /// </summary>
        /// <param name="commandBuffer">The command buffer.</param>
        internal void FireOnPostRender(CommandBuffer commandBuffer)
        {
            this.OnPostRender?.Invoke(this, commandBuffer);
        }
    }
}
