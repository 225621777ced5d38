/*
 * Holds a scene's shadow settings. Each setter stores its value and then calls Apply, which pushes
 * the three resolutions and the filter to the shadow map provider and the depth bounds flag to
 * every camera of the render manager. OnAttached subscribes to camera additions so that later
 * cameras also get the flag, and runs Apply once so that values set earlier reach the renderer.
 * OnDetached unsubscribes. While no render manager is reachable, for example before attaching,
 * Apply returns early and the values are only stored.
 */
using Evergine.Framework.Managers;
using static Evergine.Framework.Graphics.ShadowMapProvider;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Scene manager holding the shadow settings of a scene. They are handed to the shadow map
    /// provider of the render pipeline and to the cameras of the render manager.
    /// </summary>
    public class ShadowMapManager : SceneManager
    {
        /// <summary>
        /// Defaults reach the provider through the first Apply call in OnAttached.
        /// </summary>
        private ShadowMapSize directionalResolution = ShadowMapSize.Size_2048;
        private ShadowMapSize spotResolution = ShadowMapSize.Size_512;
        private ShadowMapSize punctualResolution = ShadowMapSize.Size_512;
        private Filter shadowFilter = Filter.PCF3x3;
        private bool autoDepthBounds;

        public ShadowMapSize DirectionalResolution
        {
            get => this.directionalResolution;
            set
            {
                this.directionalResolution = value;
                this.Apply();
            }
        }

        public ShadowMapSize SpotResolution
        {
            get => this.spotResolution;
            set
            {
                this.spotResolution = value;
                this.Apply();
            }
        }

        public ShadowMapSize PunctualResolution
        {
            get => this.punctualResolution;
            set
            {
                this.punctualResolution = value;
                this.Apply();
            }
        }

        public Filter ShadowFilter
        {
            get => this.shadowFilter;
            set
            {
                this.shadowFilter = value;
                this.Apply();
            }
        }

        /// <summary>
        /// Gets or sets whether the cameras compute their depth bounds to fit the shadow cascades.
        /// </summary>
        public bool AutoDepthBounds
        {
            get => this.autoDepthBounds;
            set
            {
                this.autoDepthBounds = value;
                this.Apply();
            }
        }

        /// <inheritdoc/>
        protected override bool OnAttached()
        {
            var renderManager = this.Managers?.RenderManager;
            if (renderManager != null)
            {
                renderManager.OnAddCamera += this.RenderManager_OnAddCamera;
            }

            // Subscribe before applying, so a camera added between the two steps still receives
            // the flag.
            this.Apply();
            return base.OnAttached();
        }

        /// <inheritdoc/>
        protected override void OnDetached()
        {
            var renderManager = this.Managers?.RenderManager;
            if (renderManager != null)
            {
                renderManager.OnAddCamera -= this.RenderManager_OnAddCamera;
            }

            base.OnDetached();
        }

        /// <summary>
        /// Only the camera flag is repeated for new cameras, because the provider settings are not
        /// per camera.
        /// </summary>
        private void RenderManager_OnAddCamera(object sender, Camera camera)
        {
            camera.AutoDepthBounds = this.autoDepthBounds;
        }

        private void Apply()
        {
            var renderManager = this.Managers?.RenderManager;
            if (renderManager == null)
            {
                return;
            }

            // The provider is reached only through DefaultRenderPipeline. With any other pipeline
            // the resolutions and filter stay stored here, and only the camera flag is applied.
            var provider = (renderManager.RenderPipeline as DefaultRenderPipeline)?.ShadowMapProvider;
            if (provider != null)
            {
                provider.DirectionalShadowMapResolution = this.directionalResolution;
                provider.SpotShadowMapResolution = this.spotResolution;
                provider.PunctualShadowMapResolution = this.punctualResolution;
                provider.ShadowFilter = this.shadowFilter;
            }

            // Covers cameras that already exist. Cameras added later are handled by
            // RenderManager_OnAddCamera.
            foreach (var camera in renderManager.Cameras)
            {
                camera.AutoDepthBounds = this.autoDepthBounds;
            }
        }
    }
}
