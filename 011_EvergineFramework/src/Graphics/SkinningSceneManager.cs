using System;
using System.Collections.Generic;
using Evergine.Common.Graphics;
using Evergine.Components.Graphics3D;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Managers;
using Evergine.Framework.Services;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Scene manager of the skinned renderers: before each frame is rendered it records the skinning
    /// and morphing update of every registered renderer into one command buffer.
    /// </summary>
    public class SkinningSceneManager : SceneManager
    {
        private static readonly Guid SkinningComputeEffectID = new Guid("5a3f4d6e-7c1b-5e2a-9d8f-0b1c2d3e4f50");
        private static readonly Guid MorphingComputeEffectID = new Guid("5a3f4d6e-7c1b-5e2a-9d8f-0b1c2d3e4f51");

        private readonly List<SkinnedMeshRenderer> renderers = new List<SkinnedMeshRenderer>();
        private RenderManager renderManager;

        /// <summary>
        /// Gets whether the skinning runs in compute shaders (the device supports them).
        /// </summary>
        public bool IsComputeEnabled { get; private set; }

        /// <summary>
        /// Gets the skinning compute effect, or null.
        /// </summary>
        public Effect SkinningComputeEffect { get; private set; }

        /// <summary>
        /// Gets the morphing compute effect, or null.
        /// </summary>
        public Effect MorphingComputeEffect { get; private set; }

        /// <summary>
        /// Adds a renderer to the per-frame update.
        /// </summary>
        public void RegisterSkinnedRenderer(SkinnedMeshRenderer renderer)
        {
            if (!this.renderers.Contains(renderer))
            {
                this.renderers.Add(renderer);
            }
        }

        /// <summary>
        /// Removes a renderer from the per-frame update.
        /// </summary>
        public void UnregisterSkinnedRenderer(SkinnedMeshRenderer renderer)
        {
            this.renderers.Remove(renderer);
        }

        /// <inheritdoc/>
        protected override bool OnAttached()
        {
            var container = Application.Current?.Container;
            var graphicsContext = container?.Resolve<GraphicsContext>();
            this.IsComputeEnabled = graphicsContext != null && graphicsContext.Capabilities.IsComputeShaderSupported;
            if (this.IsComputeEnabled)
            {
                var assetsService = container.Resolve<AssetsService>();
                this.SkinningComputeEffect = assetsService?.Load<Effect>(SkinningComputeEffectID);
                this.MorphingComputeEffect = assetsService?.Load<Effect>(MorphingComputeEffectID);
                this.IsComputeEnabled = this.SkinningComputeEffect != null && this.MorphingComputeEffect != null;
            }

            this.renderManager = this.Managers?.RenderManager;
            if (this.renderManager != null)
            {
                this.renderManager.OnPreRender += this.RenderManager_OnPreRender;
            }

            return base.OnAttached();
        }

        /// <inheritdoc/>
        protected override void OnDetached()
        {
            if (this.renderManager != null)
            {
                this.renderManager.OnPreRender -= this.RenderManager_OnPreRender;
                this.renderManager = null;
            }

            base.OnDetached();
        }

        private void RenderManager_OnPreRender(object sender, EventArgs e)
        {
            var queue = this.renderManager?.GraphicsPresenter?.GraphicsCommandQueue;
            if (queue == null || this.renderers.Count == 0)
            {
                return;
            }

            CommandBuffer commandBuffer = queue.CommandBuffer();
            commandBuffer.Begin();
            commandBuffer.BeginDebugMarker("Skinning");
            for (int i = 0; i < this.renderers.Count; i++)
            {
                var renderer = this.renderers[i];
                if (renderer.IsActivated)
                {
                    renderer.UpdateSkinnedMesh(commandBuffer);
                }
            }

            commandBuffer.EndDebugMarker();
            commandBuffer.End();
            commandBuffer.Commit();
        }
    }
}
