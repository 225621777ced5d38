/*
 * Keeps, for one render object in one draw context, the per-pass material resources, the material
 * setters and the effect resources used for draw calls. Collect is the per-frame entry point. A
 * newer frame count releases pending resources, and a newer draw-context generation marks the
 * entry dirty. A dirty entry unregisters its old passes, refills PassResources and
 * MaterialResourceSetters for the render path's passes, registers each pass again and fetches the
 * effect resources. SetResources and PassIsAvailable read what Collect built, and Destroy
 * unregisters the registered passes.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;
using System;

namespace Evergine.Framework.Graphics
{
    public class MaterialResourcesCacheEntry : DisposableObject
    {
        private readonly DrawContext drawContext;
        private readonly RenderObjectInfo renderObject;
        private readonly Material material;
        /// <summary>
        /// Starts true so that the first Collect builds the pass resources; MakePipelineDirty and a
        /// newer draw-context generation set it again.
        /// </summary>
        private bool isPipelineDirty;
        /// <summary>
        /// The last draw-context generation seen by Collect, starting at 0.
        /// </summary>
        private int currentGeneration;
        /// <summary>
        /// The last frame count handled by Collect, so that pending disposal runs at most once per
        /// frame number.
        /// </summary>
        private long currentFrameCount;
        private DrawContextEffectResources effectResources;

        public MaterialResourcesPerPass[] PassResources;
        public MaterialResourceSetters MaterialResourceSetters;

        private RenderObjectResourcesCache cache => this.drawContext.RenderManager.RenderObjectResourcesCache;

        private Effect Effect => this.material.Effect;

        public bool IsValid
        {
            get
            {
                // An entry is usable only while the material still has an effect and that effect
                // is not disposed.
                if (this.Effect == null)
                {
                    return false;
                }

                return !this.Effect.Disposed;
            }
        }

        public MaterialResourcesCacheEntry(DrawContext drawContext, RenderObjectInfo renderObject)
        {
            this.drawContext = drawContext;
            this.renderObject = renderObject;
            this.material = renderObject.Material;

            this.isPipelineDirty = true;
        }

        public void Collect(long frameCount)
        {
            // Check stale cache entries
            if (this.currentFrameCount < frameCount)
            {
                this.DisposePendingResources();
                this.currentFrameCount = frameCount;
            }

            // if PipelineLayoutCache has cleared its cache, we need to update the cache entry
            if (this.currentGeneration < this.drawContext.DrawContextGeneration)
            {
                this.currentGeneration = this.drawContext.DrawContextGeneration;
                this.isPipelineDirty = true;
            }

            // if PipelineLayout was built, we need to refresh draw call cache entries
            if (this.isPipelineDirty)
            {
                // Release the registrations made by the previous build before registering again.
                for (int i = 0; this.PassResources is not null && i < this.PassResources.Length; i++)
                {
                    ref MaterialResourcesPerPass previousPass = ref this.PassResources[i];
                    var previousMaterialInfo = previousPass.PassMaterialInfo;
                    if (previousMaterialInfo != null)
                    {
                        previousPass.MaterialPassResourceSet = null;
                        this.drawContext.DrawContextResources.UnregisterMaterialPass(previousMaterialInfo);
                    }
                }

                RenderPass[] renderPasses = this.drawContext.RenderPath.Passes;
                // Refills PassResources in place through ref and replaces MaterialResourceSetters.
                this.cache.GetMaterialSetters(
                    this.renderObject,
                    this.drawContext,
                    renderPasses,
                    ref this.PassResources,
                    out this.MaterialResourceSetters);

                int maxDynamicCBuffersRequired = 0;
                for (int i = 0; i < this.PassResources.Length; ++i)
                {
                    ref var pass = ref this.PassResources[i];
                    var passMaterialInfo = pass.PassMaterialInfo;
                    if (passMaterialInfo != null)
                    {
                        // Only passes that have a MaterialPassResources are registered, and the
                        // returned set is stored so that DisposePendingResources can reach it.
                        pass.MaterialPassResourceSet = this.drawContext.DrawContextResources.RegisterMaterialPass(passMaterialInfo);
                        maxDynamicCBuffersRequired = Math.Max(maxDynamicCBuffersRequired, passMaterialInfo.ResourceLayout.Description.DynamicConstantBufferCount);
                    }
                }

                this.effectResources = this.drawContext.DrawContextResources.GetDrawEffectResources(this.renderObject.Material.Effect);

                this.isPipelineDirty = false;
            }
        }

        public void SetResources(EngineShaderParameters effectParams, ref uint[] dynamicCBufferOffsets)
        {
            // Does nothing until Collect has fetched the effect resources.
            this.effectResources?.CollectDrawCall(effectParams, ref dynamicCBufferOffsets);
        }

        public bool PassIsAvailable(int passId)
        {
            // True when a pipeline was built for the pass at that index.
            return this.PassResources[passId].Pipeline != null;
        }

        public void MakePipelineDirty()
        {
            this.isPipelineDirty = true;
        }

        protected override void Destroy()
        {
            this.effectResources = null;

            // Passes are unregistered the same way as during a rebuild, with each stored set
            // cleared first.
            for (int i = 0; this.PassResources is not null && i < this.PassResources.Length; i++)
            {
                ref MaterialResourcesPerPass passResources = ref this.PassResources[i];
                var passMaterialInfo = passResources.PassMaterialInfo;
                if (passMaterialInfo != null)
                {
                    passResources.MaterialPassResourceSet = null;
                    this.drawContext.DrawContextResources.UnregisterMaterialPass(passMaterialInfo);
                }
            }
        }

        private void DisposePendingResources()
        {
            for (int i = 0; this.PassResources is not null && i < this.PassResources.Length; i++)
            {
                this.PassResources[i].MaterialPassResourceSet?.DisposePendingResources();
            }
        }

        public struct MaterialResourcesPerPass
        {
            public MaterialPassResources PassMaterialInfo;

            public GraphicsPipelineState Pipeline;

            public MaterialPassResourceSet MaterialPassResourceSet;
        }
    }
}
