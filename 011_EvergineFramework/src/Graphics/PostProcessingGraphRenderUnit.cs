/*
 * Runs one batch of post-processing graph compute nodes for a camera during the default render
 * path pass. Render closes the open render pass and dispatches each batch item with its textures
 * and material setters bound. It copies the TAA node's output into the temporal history and the
 * last output into the high-resolution intermediate target, then reopens the pass without
 * clearing. Collect, CollectBarriers and Prepare do nothing.
 */
using Evergine.Common.Graphics;
using Buffer = Evergine.Common.Graphics.Buffer;
using Evergine.Framework.Graphics.Effects;
using System.Collections.Generic;

namespace Evergine.Framework.Graphics
{
    public class PostProcessingGraphRenderUnit : RenderUnit
    {
        const string TAA_NODE_NAME = "TAA";
        const string DEFAULT_PASS = "Default";
        const string POSTPROCESSING_MARKER = "PostProcessing";
        private PostProcessingGraphProcessor ppGraphProcessor = null;
        /// <summary>
        /// Index into the processor's Batches array that selects this unit's batch.
        /// </summary>
        public int batchId;

        public PostProcessingGraphRenderUnit(PostProcessingGraphProcessor ppGraphProcessor, int batchId)
        {
            this.ppGraphProcessor = ppGraphProcessor;
            this.batchId = batchId;
        }

        public override void Collect(DrawContext drawContext)
        {
        }

        /// <summary>
        /// Only the render path's default pass runs this unit.
        /// </summary>
        public override bool PassIsAvailable(DrawContext drawContext, int passId) => drawContext.RenderPath.DefaultPathId == passId;

        public override void CollectBarriers(DrawContext drawContext, int passId, List<Buffer.Barrier> bufferBarriers, List<Texture.Barrier> textureBarriers)
        {
        }

        public override void Prepare(CommandBuffer commandBuffer, DrawContext drawContext)
        {
        }

        public override void Render(CommandBuffer commandBuffer, DrawContext drawContext, int passId)
        {
            // Contexts that are not camera contexts are ignored.
            if (!(drawContext is CameraDrawContext rdContext))
            {
                return;
            }

            // Captured before the render pass is ended so that the same framebuffer can be
            // reopened at the end.
            var finalFrameBuffer = drawContext.IntermediateFrameBuffer;

            // Draws PostProcessing
            ref PostProcessingGraphBatch batch = ref this.ppGraphProcessor.Batches[this.batchId];

            // Check if there is any PP nodes
            if (batch.items.Length == 0)
            {
                // An empty batch returns before the render pass is ended, leaving the caller's
                // pass open and AnyPostProcessingInLastFrame unset.
                return;
            }

            rdContext.AnyPostProcessingInLastFrame = true;

            // Look if any PostProcessing has TAA enabled
            rdContext.TemporalAntiAliasingEnabled = ppGraphProcessor.AnyTAANode;

            // Take any node the information about Super Resolution
            rdContext.SuperResolutionEnabled = ppGraphProcessor.AnySuperResolutionNode;

            // Disable current FB
            commandBuffer.EndRenderPass();

            // Debug information
            commandBuffer.BeginDebugMarker(POSTPROCESSING_MARKER);

            // Launch all shaders
            PostProcessingGraphBatchItem pp = null;
            // The render pass was ended above, so these dispatches and copies run outside it. Each
            // BeginDebugMarker in the loop is matched by the EndDebugMarker at its end.
            for (int i = 0; i < batch.items.Length; ++i)
            {
                pp = batch.items[i];

                // Debug information
                commandBuffer.BeginDebugMarker(pp.Name);

                // Items without a compute task still get a debug marker and the TAA check.
                if (pp.ComputeTask != null)
                {
                    foreach (var (slot, texture) in pp.InputTextureViews)
                    {
                        pp.ComputeTask.SetTextureView(texture, slot);
                    }

                    foreach (var (slot, texture) in pp.OutputTextures)
                    {
                        pp.ComputeTask.SetUATexture(texture, slot);
                    }

                    // Constant buffer updaters are reset and the setters refreshed before
                    // resources are bound, on each frame the unit renders.
                    MaterialPassResources passConfig = pp.ComputeTask.GetMaterialPassResources(DEFAULT_PASS);
                    if (passConfig.EffectTechnique != null)
                    {
                        // Reset CB updaters
                        foreach (var material_cb in passConfig.Material.CBuffers)
                        {
                            material_cb.Reset();
                        }

                        passConfig.UpdateMaterialSetters(pp.ComputeShaderResourceSetters);

                        pp.ComputeShaderResourceSetters.SetResources(drawContext.EffectAutoParamSource, pp.ComputeTask, null);
                    }

                    pp.ComputeTask.Run(commandBuffer, pp.ThreadGroupX, pp.ThreadGroupY, pp.ThreadGroupZ, DEFAULT_PASS);
                }

                // For the item named "TAA", its first unordered-access texture is copied into
                // TemporalHistory, but only when TAA is on and a history texture exists.
                if (rdContext.TemporalAntiAliasingEnabled)
                {
                    // Store current FB
                    if (pp.Name == TAA_NODE_NAME)
                    {
                        if (rdContext.TemporalHistory != null)
                        {
                            commandBuffer.CopyTextureDataTo(pp.ComputeTask.UABuffers[0].UATexture, rdContext.TemporalHistory);
                        }
                    }
                }

                commandBuffer.EndDebugMarker();
            }

            // The final output goes to color target 0 of the high-resolution intermediate
            // framebuffer, not to the framebuffer reopened below.
            if (batch.lastOutputTexture != null)
            {
                // Debug information
                commandBuffer.BeginDebugMarker("ToScreen");

                commandBuffer.CopyTextureDataTo(batch.lastOutputTexture, drawContext.HighResolutionIntermediateFrameBuffer.ColorTargets[0].Texture);
                commandBuffer.EndDebugMarker();
            }

            // Debug information
            commandBuffer.EndDebugMarker();
            // Enable again the current FB
            RenderPassDescription onePassDescription = new RenderPassDescription(finalFrameBuffer, ClearValue.None);
            // ClearValue.None reopens the pass without clearing, keeping what the copies wrote.
            commandBuffer.BeginRenderPass(ref onePassDescription);
        }
    }
}
