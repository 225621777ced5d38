/*
 * Builds the per-camera state for forward rendering: it owns the extra framebuffers for the depth
 * pre-pass and the geometry buffer, resolves pass framebuffers and fallback textures for effects,
 * and gives each visible mesh a light mask. Whenever the camera's framebuffer is processed, a
 * handler rebuilds those extra framebuffers around the current depth-stencil target. Before
 * batching, each visible mesh gets a mask from the path's light cache, or zero when it has no
 * material, no LIT directive or no bounding box. Batches only join meshes with equal masks, and a
 * batch's mask goes into the shared effect parameters. A cache keyed by material holds the lit
 * flag and is refreshed through each material's state-changed event.
 */
using Evergine.Common.Collections;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Graphics
{
    public class ForwardDrawContext : CameraDrawContext
    {
        /// <summary>
        /// Same object as RenderPath, cast once; it is null if the path is not a ForwardRenderPath,
        /// and the constructor then fails when it reads the light cache.
        /// </summary>
        private readonly ForwardRenderPath forwardRenderPath;
        /// <summary>
        /// True only when all three hold: the framebuffer has been created, the path allows the
        /// pass and this context allows it.
        /// </summary>
        internal bool ZPrePassIsAvailable => this.ZPrePassFrameBuffer != null && this.forwardRenderPath.ZPrePassIsEnabled && this.ZPrePassIsEnabled;
        internal bool GBufferPassIsAvailable => this.GBufferPassFrameBuffer != null && this.forwardRenderPath.GBufferPassIsEnabled && this.GBufferPassIsEnabled;

        // The distortion result is read from the geometry buffer, so it needs that pass.
        internal bool DistortionPassIsAvailable => this.GBufferPassIsAvailable;
        
        public FrameBuffer ZPrePassFrameBuffer { get; protected set; }
        public FrameBuffer GBufferPassFrameBuffer { get; protected set; }

        /// <summary>
        /// Per-camera switch, checked together with the path-level flag of the same name.
        /// </summary>
        public bool ZPrePassIsEnabled { get; set; } = true;
        public bool GBufferPassIsEnabled { get; set; } = true;

        /// <summary>
        /// One mask per visible mesh, indexed like CullingResult.VisibleMeshes; rebuilt each frame
        /// before batching and read by CouldBatch and CollectBatch.
        /// </summary>
        internal ulong[] lightMaskPerRenderInfo;

        /// <summary>
        /// Maps a material to whether it has the LIT directive, so the directive list is not
        /// scanned for every mesh on every frame.
        /// </summary>
        private readonly SimpleCache<Material, bool> materialIlluminationCache;
        /// <summary>
        /// Delegates are stored once so the per-mesh GetOrAdd and the CheckConsistency calls do not
        /// allocate a new delegate from the method group each time.
        /// </summary>
        private readonly Func<Material, bool> addMaterialToCache;
        private readonly Action<Material> removeMaterialFromCache;

        public ForwardDrawContext(RenderPipeline renderPipeline, CameraRenderPath renderPath, Camera camera) :
            base(renderPipeline, renderPath, camera)
        {
            this.forwardRenderPath = renderPath as ForwardRenderPath;

            // Static values, so the light buffer of the most recently constructed context is what
            // effects see.
            EffectAutoParamSource.LightBufferPtr = this.forwardRenderPath.LightCache.LightBuffer;
            EffectAutoParamSource.LightBufferSize = (uint)this.forwardRenderPath.LightCache.LightBufferSize;

            this.addMaterialToCache = this.AddMaterialToCache;
            this.removeMaterialFromCache = this.RemoveMaterialFromCache;

            this.materialIlluminationCache = new SimpleCache<Material, bool>
            {
                Expiration = 10000
            };

            // The pass framebuffers depend on the size, array size and depth target of the
            // camera's framebuffer, so they are rebuilt each time it is processed.
            this.OnFrameBufferProcessed += this.ForwardDrawContext_OnFrameBufferProcessed;
        }

        protected override void SetPerViewEngineParameters()
        {
            base.SetPerViewEngineParameters();

            // The pipeline must be a DefaultRenderPipeline; any other type yields null and the
            // next line throws.
            var graphicsPresenter = this.RenderPipeline as DefaultRenderPipeline;
            var shadowMapProvider = graphicsPresenter.ShadowMapProvider;
            // Without a shadow map provider the previous shadow buffer values stay in the static
            // parameters.
            if (shadowMapProvider != null)
            {
                EffectAutoParamSource.ShadowViewProjectionBufferPtr = shadowMapProvider.ShadowViewProjectionBuffer;
                EffectAutoParamSource.ShadowViewProjectionBufferSize = shadowMapProvider.ShadowViewProjectionBufferSize;
            }
        }

        /// <summary>
        /// Recreates the pass framebuffers: old ones are disposed first so their textures are not
        /// leaked, and a pass that is not needed keeps whatever framebuffer it already had.
        /// </summary>
        private void ForwardDrawContext_OnFrameBufferProcessed(object sender, EventArgs e)
        {
            bool needsZPrePass = this.forwardRenderPath.ZPrePassIsEnabled && this.ZPrePassIsEnabled;

            // The geometry buffer is built only when the camera renders into an intermediate
            // buffer, on top of both enable flags.
            bool needsGBuffer =
                this.forwardRenderPath.GBufferPassIsEnabled &&
                this.FrameBuffer.IntermediateBufferAssociated &&
                this.GBufferPassIsEnabled;

            // Width and height come from the intermediate buffer when there is one, while array
            // size and sample count below come from the camera's own framebuffer.
            var currentFrameBuffer = this.IntermediateFrameBuffer ?? this.FrameBuffer;

            FrameBufferAttachment? depthStencilTarget = null;

            if (needsZPrePass || needsGBuffer)
            {
                // Both passes attach the same depth-stencil target as the main pass, so depth
                // written there is shared with the later passes.
                depthStencilTarget = currentFrameBuffer.DepthStencilTarget;  // RESULT (ZPREPASS OR GBUFFER) NEEDS DEPTH!!
            }

            if (needsZPrePass)
            {
                this.DisposeZPrePassFrameBuffer();

                var zPrePassColorDesc = new TextureDescription
                {
                    Type = (this.FrameBuffer.ArraySize > 1) ? TextureType.Texture2DArray : TextureType.Texture2D,
                    Format = PixelFormat.R8G8B8A8_UNorm,
                    Width = currentFrameBuffer.Width,
                    Height = currentFrameBuffer.Height,
                    Depth = 1,
                    ArraySize = this.FrameBuffer.ArraySize,
                    Flags = TextureFlags.RenderTarget | TextureFlags.ShaderResource,
                    CpuAccess = ResourceCpuAccess.None,
                    MipLevels = 1,
                    Usage = ResourceUsage.Default,
                    SampleCount = this.FrameBuffer.SampleCount,
                };

                Texture zPrePassColor = this.RenderPath.GraphicsContext.Factory.CreateTexture(zPrePassColorDesc, "ZPrePassColor");

                this.ZPrePassFrameBuffer = this.RenderPath.GraphicsContext.Factory.CreateFrameBuffer(
                    depthStencilTarget,
                    new FrameBufferAttachment[]
                    {
                        //RT0: XYZ: normal, W: SaturatedSqrt(perceptualRoughness)
                        new FrameBufferAttachment(zPrePassColor)
                    },
                    managed: false);
            }

            if (needsGBuffer)
            {
                this.DisposeGBufferPassFrameBuffer();

                // Three color targets, the second in 16-bit float and the third in 16-bit unorm;
                // their order sets the index used by GetTexture.
                var gBufferRT0PassColorDesc = new TextureDescription
                {
                    Type = (this.FrameBuffer.ArraySize > 1) ? TextureType.Texture2DArray : TextureType.Texture2D,
                    Format = PixelFormat.R8G8B8A8_UNorm,
                    Width = currentFrameBuffer.Width,
                    Height = currentFrameBuffer.Height,
                    Depth = 1,
                    ArraySize = this.FrameBuffer.ArraySize,
                    Flags = TextureFlags.RenderTarget | TextureFlags.ShaderResource,
                    CpuAccess = ResourceCpuAccess.None,
                    MipLevels = 1,
                    Usage = ResourceUsage.Default,
                    SampleCount = this.FrameBuffer.SampleCount,
                };

                var gBufferRT1PassColorDesc = new TextureDescription
                {
                    Type = (this.FrameBuffer.ArraySize > 1) ? TextureType.Texture2DArray : TextureType.Texture2D,
                    Format = PixelFormat.R16G16B16A16_Float,
                    Width = currentFrameBuffer.Width,
                    Height = currentFrameBuffer.Height,
                    Depth = 1,
                    ArraySize = this.FrameBuffer.ArraySize,
                    Flags = TextureFlags.RenderTarget | TextureFlags.ShaderResource,
                    CpuAccess = ResourceCpuAccess.None,
                    MipLevels = 1,
                    Usage = ResourceUsage.Default,
                    SampleCount = this.FrameBuffer.SampleCount,
                };

                var gBufferRT2PassColorDesc = new TextureDescription
                {
                    Type = (this.FrameBuffer.ArraySize > 1) ? TextureType.Texture2DArray : TextureType.Texture2D,
                    Format = PixelFormat.R16G16B16A16_UNorm,
                    Width = currentFrameBuffer.Width,
                    Height = currentFrameBuffer.Height,
                    Depth = 1,
                    ArraySize = this.FrameBuffer.ArraySize,
                    Flags = TextureFlags.RenderTarget | TextureFlags.ShaderResource,
                    CpuAccess = ResourceCpuAccess.None,
                    MipLevels = 1,
                    Usage = ResourceUsage.Default,
                    SampleCount = this.FrameBuffer.SampleCount,
                };

                Texture gBufferRT0PassColor = this.RenderPath.GraphicsContext.Factory.CreateTexture(gBufferRT0PassColorDesc, "GBufferRT0PassColorDesc");
                Texture gBufferRT1PassColor = this.RenderPath.GraphicsContext.Factory.CreateTexture(gBufferRT1PassColorDesc, "GBufferRT1PassColorDesc");
                Texture gBufferRT2PassColor = this.RenderPath.GraphicsContext.Factory.CreateTexture(gBufferRT2PassColorDesc, "GbufferRT2PassColor");

                // Attachment order 0, 1, 2 matches the ColorTargets indices read in GetTexture and
                // disposed in DisposeGBufferPassFrameBuffer.
                this.GBufferPassFrameBuffer = this.RenderPath.GraphicsContext.Factory.CreateFrameBuffer(
                    depthStencilTarget,
                    new FrameBufferAttachment[]
                    {
                        //XYZ: normal
                        new FrameBufferAttachment(gBufferRT0PassColor),

                        //RG: motion XY, B: UNUSED, A: UNUSED
                        new FrameBufferAttachment(gBufferRT1PassColor),

                        //RG: direction, B: index of refraction, A: 8 bits padding
                        new FrameBufferAttachment(gBufferRT2PassColor)
                    },
                    managed: false);
            }
        }

        /// <summary>
        /// Disposes the three color textures this class created, then the framebuffer; the depth
        /// target is not disposed here because it belongs to the camera's framebuffer.
        /// </summary>
        private void DisposeGBufferPassFrameBuffer()
        {
            if (this.GBufferPassFrameBuffer != null)
            {
                this.GBufferPassFrameBuffer.ColorTargets[0].Texture.Dispose();
                this.GBufferPassFrameBuffer.ColorTargets[1].Texture.Dispose();
                this.GBufferPassFrameBuffer.ColorTargets[2].Texture.Dispose();

                this.GBufferPassFrameBuffer?.Dispose();
                this.GBufferPassFrameBuffer = null;
            }
        }

        /// <summary>
        /// Same pattern for the single pre-pass color target.
        /// </summary>
        private void DisposeZPrePassFrameBuffer()
        {
            if (this.ZPrePassFrameBuffer != null)
            {
                this.ZPrePassFrameBuffer.ColorTargets[0].Texture.Dispose();
                this.ZPrePassFrameBuffer?.Dispose();
                this.ZPrePassFrameBuffer = null;
            }
        }

        /// <inheritdoc />
        public override FrameBuffer GetPassFramebuffer(int passID)
        {
            // The base result is used only for the default pass and any unknown id; the pre-pass
            // and geometry pass ids may return null when their framebuffers were never built.
            var defaultFrameBuffer = base.GetPassFramebuffer(passID);

            switch (passID)
            {
                case ForwardRenderPath.Forward_ZPrePass:
                    return this.ZPrePassFrameBuffer;
                case ForwardRenderPath.Forward_GBuffer:
                    return this.GBufferPassFrameBuffer;
                case ForwardRenderPath.Forward_Default:
                default:
                    return defaultFrameBuffer;
            }
        }

        /// <inheritdoc />
        public override Texture GetTexture(Effects.Analyzer.TextureInfo.TextureSemantic textureSemantic, int textureIndex)
        {
            // The base class resolves first, and only a null result falls through to the
            // forward-specific semantics below.
            var texture = base.GetTexture(textureSemantic, textureIndex);
            if (texture != null)
            {
                return texture;
            }

            switch (textureSemantic)
            {
                case Effects.Analyzer.TextureInfo.TextureSemantic.FrameBuffer:
                    // Each semantic here has a single texture, so only index 0 (or a negative
                    // index) resolves; others return null.
                    if (textureIndex < 1)
                    {
                        texture = this.FrameBuffer.ColorTargets[0].Texture;
                    }

                    break;
                case Effects.Analyzer.TextureInfo.TextureSemantic.DFGLut:
                    if (textureIndex < 1)
                    {
                        var graphicsPresenter = this.RenderPipeline as DefaultRenderPipeline;
                        texture = graphicsPresenter.DFGLut;
                    }

                    break;
                case Effects.Analyzer.TextureInfo.TextureSemantic.Translucency:
                    if (textureIndex < 1)
                    {
                        var graphicsPresenter = this.RenderPipeline as DefaultRenderPipeline;
                        texture = graphicsPresenter.Translucency;
                    }

                    break;
                // These three cases read GBufferPassFrameBuffer without a null check, so they need
                // the geometry pass to have been built.
                case Effects.Analyzer.TextureInfo.TextureSemantic.GBufferNormalsPass:
                    if (textureIndex < 1)
                    {
                        texture = this.GBufferPassFrameBuffer.ColorTargets[0].Texture;
                    }

                    break;
                case Effects.Analyzer.TextureInfo.TextureSemantic.GBufferMotionVectorsPass:
                    if (textureIndex < 1)
                    {
                        texture = this.GBufferPassFrameBuffer.ColorTargets[1].Texture;
                    }
                    
                    break;
                case Effects.Analyzer.TextureInfo.TextureSemantic.GBufferDistortionPass:
                    if (textureIndex < 1)
                    {
                        texture = this.GBufferPassFrameBuffer.ColorTargets[2].Texture;
                    }
                    break;
            }

            return texture;
        }

        protected override void CollectBatches()
        {
            // Masks are refreshed first so that CouldBatch and CollectBatch, which index into
            // them, see this frame's values.
            this.CollectRenderObjectLightMasks();

            base.CollectBatches();
        }

        public override void CollectBatch(ref RenderBatch batch)
        {
            // Since CouldBatch only joins meshes with equal masks, the first mesh's mask is valid
            // for the whole batch.
            var renderObjectIndex = this.sortKeys[batch.StartIndex].Index;
            EffectAutoParamSource.ForwardLightMask = this.lightMaskPerRenderInfo[renderObjectIndex];

            base.CollectBatch(ref batch);
        }

        /// <summary>
        /// For example, meshes with masks 0b101 and 0b100 stay in separate batches even when
        /// everything else matches.
        /// </summary>
        protected override bool CouldBatch(int idxA, RenderObjectInfo meshA, int idxB, RenderObjectInfo meshB) => this.lightMaskPerRenderInfo[idxA] == this.lightMaskPerRenderInfo[idxB];

        private void CollectRenderObjectLightMasks()
        {
            var renderObjects = this.CullingResult.VisibleMeshes;
            var count = renderObjects.Count;

            // Grows the array to hold at least count masks; entries past count keep stale values
            // and are not read for this frame.
            ArrayHelpers.EnsureCapacityPo2(ref this.lightMaskPerRenderInfo, count);

            for (int i = 0; i < count; i++)
            {
                RenderObjectInfo meshInfo = renderObjects.Items[i];

                // A mesh without a material counts as unlit, so its mask is 0.
                bool materialIsLighted = meshInfo.Material != null ? this.materialIlluminationCache.GetOrAdd(meshInfo.Material, this.addMaterialToCache) : false;

                this.lightMaskPerRenderInfo[i] = materialIsLighted ? this.GetRenderInfoLightMask(meshInfo) : 0;
            }

            // The removal callback unsubscribes from each material the cache drops, so evicted
            // materials no longer call back into this context.
            this.materialIlluminationCache.CheckConsistency(this.removeMaterialFromCache);
        }

        private bool AddMaterialToCache(Material material)
        {
            // Removing before adding keeps exactly one subscription, even when this is re-run from
            // MaterialStateChanged for a material already cached.
            material.MaterialStateChanged -= this.MaterialStateChanged;
            material.MaterialStateChanged += this.MaterialStateChanged;
            return this.CheckIfMaterialIsIlluminated(material);
        }

        /// <summary>
        /// A change to a material's state may add or remove the LIT directive, so its cached flag
        /// is recomputed.
        /// </summary>
        private void MaterialStateChanged(object sender, EventArgs e)
        {
            if (sender is Material m)
            {
                this.materialIlluminationCache.UpdateOrAdd(m, () => this.AddMaterialToCache(m));
            }
        }

        private bool CheckIfMaterialIsIlluminated(Material material)
        {
            // If ActiveDirectivesNames is null, the lifted comparison with null is false, the loop
            // does not run and the material counts as unlit.
            for(int i=0; i<material.ActiveDirectivesNames?.Length; i++)
            {
                // Exact, case-sensitive match; "lit" would not count.
                if (material.ActiveDirectivesNames[i] == "LIT")
                {
                    return true;
                }
            }
            return false;
        }

        private void RemoveMaterialFromCache(Material material) => material.MaterialStateChanged -= this.MaterialStateChanged;

        private ulong GetRenderInfoLightMask(RenderObjectInfo renderObject)
        {
            // A mesh without a bounding box cannot be tested against light volumes and gets mask
            // 0, the same as an unlit material.
            if (renderObject.BoundingBox.HasValue)
            {
                BoundingBox boundingBox = renderObject.BoundingBox.Value;
                return ((ForwardRenderPath)this.RenderPath).LightCache.QueryLightMask(this, ref boundingBox);
            }

            return 0UL;
        }

        protected override void Destroy()
        {
            // Unsubscribed first so no rebuild can recreate framebuffers after they are disposed
            // below.
            this.OnFrameBufferProcessed -= this.ForwardDrawContext_OnFrameBufferProcessed;
            this.DisposeZPrePassFrameBuffer();
            this.DisposeGBufferPassFrameBuffer();

            var previousExpiration = this.materialIlluminationCache.Expiration;
            // TimeSpan.FromTicks(-1).Ticks is -1; CheckConsistency runs with it and the removal
            // callback, then the old value (10000 unless changed) is restored.
            this.materialIlluminationCache.Expiration = TimeSpan.FromTicks(-1).Ticks;
            this.materialIlluminationCache.CheckConsistency(this.removeMaterialFromCache);
            this.materialIlluminationCache.Expiration = previousExpiration;

            base.Destroy();
        }

    }
}
