/*
 * Caches GPU pipeline states and material resource setters so render objects with the same layout,
 * material, render states and topology reuse them. For each render pass, GetMaterialSetters builds
 * a hash of those inputs, creates a pipeline only on a cache miss, and writes it into the caller's
 * per-pass array. A pass that cannot draw the object gets null instead. It also folds each
 * drawable pass's shader hash into one key for a shared MaterialResourceSetters. Dispose releases
 * the cached pipelines and empties both caches.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Materials;
using Evergine.Framework.Managers;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Gets  and caches the valid shared resources for all <see cref="RenderObjectInfo"/> of a <see cref="RenderManager"/>.
    /// </summary>
    public class RenderObjectResourcesCache : IDisposable
    {
        private bool disposed;

        private readonly GraphicsContext graphicsContext;
        /// <summary>
        /// Keyed by the combined pipeline hash built in GetMaterialSetters; entries live until
        /// Dispose.
        /// </summary>
        private readonly Dictionary<uint, GraphicsPipelineState> pipelineStateCache;
        /// <summary>
        /// Keyed by the fold of shader hashes over the drawable passes.
        /// </summary>
        private readonly Dictionary<uint, MaterialResourceSetters> materialResourceSettersCache;

        public RenderObjectResourcesCache(GraphicsContext graphicsContext)
        {
            this.graphicsContext = graphicsContext;
            this.pipelineStateCache = new Dictionary<uint, GraphicsPipelineState>();
            this.materialResourceSettersCache = new Dictionary<uint, MaterialResourceSetters>();
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="RenderObjectResourcesCache"/> class.
        /// </summary>
        ~RenderObjectResourcesCache()
        {
            this.Dispose(false);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets the material resource setters and validates the specific resources against the <see cref="PassKey"/>.
        /// </summary>
        /// <param name="renderMesh">Render object.</param>
        /// <param name="drawContext">Render pass information.</param>
        /// <param name="passes">Render passes.</param>
        /// <param name="passResources">Current resources per pass.</param>
        /// <param name="materialSetters">The valid and common material setters.</param>
        public void GetMaterialSetters(RenderObjectInfo renderMesh, DrawContext drawContext, RenderPass[] passes, ref MaterialResourcesCacheEntry.MaterialResourcesPerPass[] passResources, out MaterialResourceSetters materialSetters)
        {
            // Makes sure the caller's reusable array has a slot for every pass.
            ArrayHelpers.EnsureCapacity(ref passResources, passes.Length);

            InputLayouts inputLayouts = renderMesh.InputLayouts;
            uint inputLayoutId = renderMesh.InputLayoutID;
            PrimitiveTopology pt = renderMesh.PrimitiveTopology;
            Material material = renderMesh.Material;
            // Stays 0 when no pass is drawable, so all such objects share one setters entry.
            uint materialSetterCacheID = 0;

            string[] effectDirectives;
            // With no extra directives, the material's own array is used as is. Otherwise a new
            // array holds the material's directives followed by the draw context's.
            if (drawContext.AdditionalEffectDirectives == null || drawContext.AdditionalEffectDirectives.Length == 0)
            {
                effectDirectives = material.ActiveDirectivesNames;
            }
            else
            {
                int baseLen = material.ActiveDirectivesNames != null ? material.ActiveDirectivesNames.Length : 0;
                effectDirectives = new string[baseLen + drawContext.AdditionalEffectDirectives.Length];
                if (baseLen > 0)
                {
                    Array.Copy(material.ActiveDirectivesNames, 0, effectDirectives, 0, baseLen);
                }

                Array.Copy(drawContext.AdditionalEffectDirectives, 0, effectDirectives, baseLen, drawContext.AdditionalEffectDirectives.Length);
            }

            // Order matters: "A,B" and "B,A" hash differently. string.GetHashCode can differ
            // between processes, so keys hold only within one run.
            int directiveHash = string.Join(",", effectDirectives).GetHashCode();

            for (int i = 0; i < passes.Length; i++)
            {
                ref MaterialResourcesCacheEntry.MaterialResourcesPerPass materialResourcesPerPass = ref passResources[i];

                // A pass gets a null Pipeline and adds nothing to the setters key when it has no
                // framebuffer, no material resources, an input layout the mesh cannot supply, or
                // no layer description.
                FrameBuffer frameBuffer = drawContext.GetPassFramebuffer(i);
                if (frameBuffer == null)
                {
                    materialResourcesPerPass.Pipeline = null;
                    continue;
                }

                string passName = passes[i].Name;
                MaterialPassResources materialInfo = material?.GetMaterialResources(effectDirectives, passName);
                materialResourcesPerPass.PassMaterialInfo = materialInfo;
                if (materialInfo == null)
                {
                    materialResourcesPerPass.Pipeline = null;
                    continue;
                }

                // Only graphics shader descriptions are checked against the mesh's input layouts.
                if (materialInfo.EffectTechnique.ShaderStateDescription is GraphicsShaderStateDescription render &&
                    (inputLayouts == null || !inputLayouts.IsAssignable(render.ShaderInputLayout)))
                {
                    materialResourcesPerPass.Pipeline = null;
                    continue;
                }

                if (material.LayerDescription == null)
                {
                    materialResourcesPerPass.Pipeline = null;
                    continue;
                }

                var rss = materialInfo.RenderStates;
                // The pipeline key is built from the layer description, the pass render states,
                // the shader plus effect plus directives, the topology and the winding flag.
                uint rssHash = (uint)material.LayerDescription.GetHashCode();
                uint shaderAndRenderStatesHash = (uint)rss.GetHashCode();
                uint shaderHash = (uint)(materialInfo.EffectTechnique.ShaderStateDescription.GetHashCode() + material.Effect.GetHashCode() + directiveHash);
                uint flipWinding = renderMesh.FlipWinding == true ? (uint)1 : 0;

                uint pipelineHashCode = 0;
                // Each step multiplies by 397 and XORs in the next part; uint overflow wraps in
                // the default unchecked context. After this first step the key equals
                // inputLayoutId, because 0 × 397 is 0.
                pipelineHashCode = (pipelineHashCode * 397) ^ inputLayoutId;
                pipelineHashCode = (pipelineHashCode * 397) ^ rssHash;
                pipelineHashCode = (pipelineHashCode * 397) ^ shaderAndRenderStatesHash;
                pipelineHashCode = (pipelineHashCode * 397) ^ shaderHash; // By material and effect
                pipelineHashCode = (pipelineHashCode * 397) ^ (uint)pt;
                pipelineHashCode = (pipelineHashCode * 397) ^ flipWinding;

                // Override hashcode computed for material MaterialResourceSetters
                materialSetterCacheID = (materialSetterCacheID * 397) ^ shaderHash;

                // Get Pipeline State from cache
                if (!this.pipelineStateCache.TryGetValue(pipelineHashCode, out var graphicsPipelineState))
                {
                    // Built only on a miss. The outputs come from this pass's framebuffer, and the
                    // only resource layout is the pass's material layout.
                    GraphicsPipelineDescription description = new GraphicsPipelineDescription()
                    {
                        InputLayouts = inputLayouts,
                        PrimitiveTopology = pt,
                        Outputs = frameBuffer.OutputDescription,
                        ResourceLayouts = new[] { materialInfo.ResourceLayout },
                        RenderStates = rss,
                        Shaders = materialInfo.EffectTechnique.ShaderStateDescription as GraphicsShaderStateDescription,
                    };

                    // FrontCounterClockwise becomes false when it equals FlipWinding and true
                    // otherwise. That keeps the value for an unflipped mesh and inverts it for a
                    // flipped one; for example, false with FlipWinding true gives true.
                    description.RenderStates.RasterizerState.FrontCounterClockwise = description.RenderStates.RasterizerState.FrontCounterClockwise ==
                        renderMesh.FlipWinding ? false : true;

                    graphicsPipelineState = this.graphicsContext.Factory.CreateGraphicsPipeline(ref description);
                    this.pipelineStateCache.Add(pipelineHashCode, graphicsPipelineState);
                }

                materialResourcesPerPass.Pipeline = graphicsPipelineState;
            }

            // Get MaterialResourceSetters from cache
            if (!this.materialResourceSettersCache.TryGetValue(materialSetterCacheID, out materialSetters))
            {
                materialSetters = new MaterialResourceSetters();
                for (int j = 0; j < passResources.Length; j++)
                {
                    passResources[j].PassMaterialInfo?.UpdateMaterialSetters(materialSetters);
                }

                this.materialResourceSettersCache.Add(materialSetterCacheID, materialSetters);
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="RenderObjectResourcesCache"/> class and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">A value indicating whether this instance is disposing.</param>
        public virtual void Dispose(bool disposing)
        {
            // Later calls do nothing. The finalizer path, with disposing false, only marks the
            // object disposed and leaves the caches untouched.
            if (!this.disposed)
            {
                if (disposing)
                {
                    foreach (var pipelineState in this.pipelineStateCache.Values)
                    {
                        pipelineState.Dispose();
                    }

                    this.pipelineStateCache.Clear();
                    this.materialResourceSettersCache.Clear();
                }

                this.disposed = true;
            }
        }
    }
}
