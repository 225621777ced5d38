/*
 * Abstract renderer that mirrors the render manager's cameras and lights into subclass-defined
 * handling. BaseInitialize stores the manager, routes its camera and light add and remove events
 * to the abstract Add and Remove methods, resolves the Clock, and only then calls Initialize. The
 * pipeline owns the per-frame constant buffer collection that draw contexts read, and exposes
 * pre-render, post-render and per-camera events for subclasses and contexts to raise. On Destroy,
 * it disposes each supported render path and detaches from the manager.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Managers;
using Evergine.Framework.Services;
using System;
using System.Collections.Generic;
using Evergine.Framework.Graphics.Effects.Analyzer;

namespace Evergine.Framework.Graphics
{
    public abstract class RenderPipeline : DisposableObject
    {
        protected RenderPipeline()
        {
        }

        public abstract CameraRenderPath DefaultRenderPath { get; }

        public abstract IReadOnlyList<CameraRenderPath> SupportedRenderPaths { get; }

        /// <summary>
        /// Per-frame collection with a single slot, read by draw contexts through
        /// DrawContextResources.PerSceneCBufferCollection.
        /// </summary>
        public CBufferCollectionUpdater PerSceneCBufferCollection = new CBufferCollectionUpdater(UpdatePolicy.PerFrame, 1);

        public RenderManager RenderManager { get; private set; }

        public Clock Clock;

        /// <summary>
        /// Returns a new empty list on every read unless a subclass overrides it.
        /// </summary>
        public virtual List<string> AdditionalEffectDirectives => new List<string>();

        public event EventHandler OnPreRender;
        public event EventHandler OnPostRender;
        public event EventHandler<DrawContext> OnCameraRender;

        protected abstract void Initialize();

        public void BaseInitialize(RenderManager renderManager)
        {
            this.RenderManager = renderManager;
            this.RenderManager.OnAddCamera += this.RenderManager_OnAddCamera;
            this.RenderManager.OnRemoveCamera += this.RenderManager_OnRemoveCamera;
            this.RenderManager.OnAddLight += this.RenderManager_OnAddLight;
            this.RenderManager.OnRemoveLight += this.RenderManager_OnRemoveLight;

            // Resolved before Initialize so that subclass initialization can already use both
            // Clock and RenderManager.
            this.Clock = Application.Current.Container.Resolve<Clock>();

            this.Initialize();
        }

        public abstract void AddRenderPath(CameraRenderPath renderPath);

        public abstract bool RemoveRenderPath(CameraRenderPath renderPath);

        public abstract void AddCamera(Camera camera);

        public abstract void RemoveCamera(Camera camera);

        public abstract void AddLight(Light light);

        public abstract void RemoveLight(Light light);

        public abstract void Render(TimeSpan gameTime);

        protected virtual void PreparingNextFrame()
        {
            for (int i = 0; i < this.RenderManager.Drawables.Count; i++)
            {
                // Calls UpdatePreWorldMatrix on every drawable, in list order.
                this.RenderManager.Drawables[i].UpdatePreWorldMatrix();
            }
        }

        /// <summary>
        /// Destroy this instance.
        /// </summary>
        protected override void Destroy()
        {
            // Every supported render path is disposed here, so the paths must not be used after
            // the pipeline is destroyed.
            foreach (var renderPath in this.SupportedRenderPaths)
            {
                renderPath.Dispose();
            }

            // RenderManager is null when BaseInitialize never ran, and in that case detaching is
            // skipped.
            if (this.RenderManager != null)
            {
                this.RenderManager.OnAddCamera -= this.RenderManager_OnAddCamera;
                this.RenderManager.OnRemoveCamera -= this.RenderManager_OnRemoveCamera;
                this.RenderManager.OnAddLight -= this.RenderManager_OnAddLight;
                this.RenderManager.OnRemoveLight -= this.RenderManager_OnRemoveLight;
            }
        }

        private void RenderManager_OnAddCamera(object sender, Camera camera)
        {
            this.AddCamera(camera);
        }

        private void RenderManager_OnRemoveCamera(object sender, Camera camera)
        {
            this.RemoveCamera(camera);
        }

        private void RenderManager_OnAddLight(object sender, Light light)
        {
            this.AddLight(light);
        }

        private void RenderManager_OnRemoveLight(object sender, Light light)
        {
            this.RemoveLight(light);
        }

        public void FireOnCameraRender(DrawContext drawContext)
        {
            // Passes the draw context as the event argument, whereas the pre-render and
            // post-render events pass null args.
            this.OnCameraRender?.Invoke(this, drawContext);
        }

        protected void FireOnPreRender()
        {
            this.OnPreRender?.Invoke(this, null);
        }

        protected void FireOnPostRender()
        {
            this.OnPostRender?.Invoke(this, null);
        }
    }
}
