/*
 * Drives per-frame rendering for every registered camera and the shadow maps of the lights those
 * cameras see. Initialize must run before cameras or lights are added. It builds the effect
 * directive list, the draw context lists, the shadow render path, the shadow map provider (only
 * when shadow maps are supported) and the forward camera path. Cameras get a draw context from
 * their own render path or the first registered one, and the contexts are kept sorted by camera
 * order. Shadow-casting lights get a light draw context plus reserved shadow map slots. Render
 * walks the sorted cameras, and RenderSingleCamera records each visible light's shadow passes and
 * then the camera pass into one command buffer per camera.
 */
using Evergine.Common.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using Evergine.Common;
using Evergine.Common.Graphics.VertexFormats;
using Evergine.Framework.Services;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Default Render Pipeline implementation.
    /// </summary>
    public class DefaultRenderPipeline : RenderPipeline
    {
        /// <summary>
        /// Shadow enabled constant
        /// </summary>
        private const string SHADOW_SUPPORTED = "SHADOW_SUPPORTED";

        /// <summary>
        /// Low profile
        /// </summary>
        private const string LOW_PROFILE = "LOW_PROFILE";

        /// <summary>
        /// Debug mode
        /// </summary>
        private const string DEBUG_MODE = "DEBUG";

        /// <summary>
        /// Directives added on demand by RefreshLightTypeDirectives, one per light family, at most
        /// once each.
        /// </summary>
        private const string POINT_LIGHT = "POINT_LIGHT";
        private const string SPOT_LIGHT = "SPOT_LIGHT";
        private const string AREA_LIGHT = "AREA_LIGHT";

        /// <summary>
        /// Debug marker labels for the six cube faces recorded for point and area light shadows.
        /// </summary>
        private readonly string[] FaceNames = new string[] { "Face0", "Face1", "Face2", "Face3", "Face4", "Face5" };

        /// <summary>
        /// Four cascade names; RenderSingleCamera indexes them up to NumCascades, so that count
        /// must not exceed four.
        /// </summary>
        private string[] CascadeNames;

        /// <summary>
        /// Filled from Enum.GetNames and indexed by the numeric LightType, which picks the right
        /// name only while the enum values run consecutively from zero.
        /// </summary>
        private readonly string[] LightTypeNames;

        /// <summary>
        /// List of components to render per camera.
        /// </summary>
        protected List<CameraDrawContext> cameraDrawContextList;

        /// <summary>
        /// List of components to render per light.
        /// </summary>
        protected List<LightDrawContext> lightDrawContextList;

        /// <summary>
        /// The assets service.
        /// </summary>
        protected AssetsService assetsService;

        /// <summary>
        /// The light render path
        /// </summary>
        private LightRenderPath lightRenderPath;

        /// <summary>
        /// The shadow map provider
        /// </summary>
        private ShadowMapProvider shadowMapProvider;

        /// <summary>
        /// The DFG Lut texture
        /// </summary>
        private Lazy<Evergine.Common.Graphics.Texture> dfgLut;

        /// <summary>
        /// The translucency texture
        /// </summary>
        private Lazy<Common.Graphics.Texture> translucency;
        
        /// <summary>
        /// The collection of supported camera render paths.
        /// </summary>
        private List<CameraRenderPath> cameraRenderPaths = new List<CameraRenderPath>();

        /// <summary>
        /// List of additional effect directives.
        /// </summary>
        private List<string> additionalEffectDirectives;

        /// <inheritdoc/>
        public override List<string> AdditionalEffectDirectives => this.additionalEffectDirectives;

        /// <summary>
        /// Gets the DFG Lut texture.
        /// </summary>
        /// <value>The DFG Lut texture.</value>
        public Evergine.Common.Graphics.Texture DFGLut => this.dfgLut?.Value;

        /// <summary>
        /// Gets the translucency texture.
        /// </summary>
        public Common.Graphics.Texture Translucency => this.translucency?.Value;
        
        /// <summary>
        /// Gets the light render path.
        /// </summary>
        /// <value>
        /// The light render path.
        /// </value>
        public LightRenderPath LightRenderPath
        {
            get
            {
                return this.lightRenderPath;
            }
        }

        /// <summary>
        /// Gets the shadow map provider.
        /// </summary>
        /// <value>
        /// Returns the shadow map provider.
        /// </value>
        public ShadowMapProvider ShadowMapProvider
        {
            get { return this.shadowMapProvider; }
        }

        /// <inheritdoc/>
        public override CameraRenderPath DefaultRenderPath => this.cameraRenderPaths.FirstOrDefault();

        /// <inheritdoc/>
        public override IReadOnlyList<CameraRenderPath> SupportedRenderPaths => this.cameraRenderPaths.AsReadOnly();

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultRenderPipeline"/> class.
        /// </summary>
        public DefaultRenderPipeline()
            : base()
        {
            this.LightTypeNames = Enum.GetNames(typeof(LightType));
        }

        /// <summary>
        /// Render a frame.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public override void Render(TimeSpan gameTime)
        {
            // Order matters: pre-render event, shadow frame start, every camera, next-frame
            // preparation, then the post-render event.
            this.FireOnPreRender();

            // The provider is null when the device lacks shadow map support, hence the conditional
            // call.
            this.shadowMapProvider?.BeginFrame();

            // Render all data
            for (int i = 0; i < this.cameraDrawContextList.Count; i++)
            {
                CameraDrawContext currentDrawContext = this.cameraDrawContextList[i];
                this.RenderSingleCamera(currentDrawContext);
            }

            this.PreparingNextFrame();

            this.FireOnPostRender();
        }

        /// <summary>
        /// Initializes this components.
        /// </summary>
        protected override void Initialize()
        {
            var currentPlatfom = OperatingSystemHelper.GetCurrentPlatfom();
            this.additionalEffectDirectives = new List<string>();
            // Directives are added in a fixed order: low profile, shadow support, then debug in
            // the editor; light type directives are appended later by AddLight.
            if (Application.Current.IsLowProfile)
            {
                this.additionalEffectDirectives.Add(LOW_PROFILE);
            }

            if (this.RenderManager.GraphicsContext.Capabilities.IsShadowMapSupported)
            {
                this.additionalEffectDirectives.Add(SHADOW_SUPPORTED);
            }

            if (Application.Current.IsEditor)
            {
                this.additionalEffectDirectives.Add(DEBUG_MODE);
            }

            // Must be resolved before the lazies below are first read, since their loaders use it.
            this.assetsService = Application.Current.Container.Resolve<AssetsService>();

            // Load Lut
            this.dfgLut = new Lazy<Evergine.Common.Graphics.Texture>(this.LoadDFGLutTexture);
            // Textures load on the first read of DFGLut or Translucency; before Initialize both
            // properties return null.
            this.translucency = new Lazy<Common.Graphics.Texture>(this.LoadTranslucencyTexture);

            // Create list of components to render.
            this.cameraDrawContextList = new List<CameraDrawContext>();
            // These lists only exist from here on, so AddCamera or AddLight before Initialize
            // would dereference null.
            this.lightDrawContextList = new List<LightDrawContext>();

            // Create Render Pass controllers

            // shadow map
            this.lightRenderPath = new ShadowRenderPath(this.RenderManager);

            // Without shadow map support no provider exists; AddLight returns early in that case.
            // Light draw contexts and the shadow toggle handler are only set up after that check,
            // so the unguarded provider calls in RenderSingleCamera and
            // Light_OnShadowEnabledChanged are not reached.
            if (this.RenderManager.GraphicsContext.Capabilities.IsShadowMapSupported)
            {
                this.shadowMapProvider = new ShadowMapProvider(this);
            }

            // Create camera renderpaths
            this.cameraRenderPaths = new List<CameraRenderPath>
            {
                new ForwardRenderPath(this.RenderManager),
            };

            // Names Cascade0 to Cascade3 for the directional cascade markers.
            this.CascadeNames = Enumerable.Range(0, 4).Select(i => $"Cascade{i}").ToArray();
        }

        /// <inheritdoc />
        public override void AddRenderPath(CameraRenderPath renderPath)
        {
            // Adding and removing render paths are serialized by locking the list itself.
            lock (this.cameraRenderPaths)
            {
                this.cameraRenderPaths.Add(renderPath);
            }
        }

        /// <inheritdoc />
        public override bool RemoveRenderPath(CameraRenderPath renderPath)
        {
            lock (this.cameraRenderPaths)
            {
                return this.cameraRenderPaths.Remove(renderPath);
            }
        }

        /// <inheritdoc />
        public override void AddCamera(Camera camera)
        {
            // A camera without its own render path uses the first registered path.
            CameraDrawContext newDrawContext = (camera.RenderPath ?? this.DefaultRenderPath).CreateNewCameraDrawContext(this, camera);

            camera.DrawContext = newDrawContext;
            this.cameraDrawContextList.Add(newDrawContext);

            // Re-sorted after each insertion; List.Sort is unstable, so cameras with equal
            // CameraOrder may render in either order.
            this.SortDrawContexts();

            // RemoveCamera detaches both handlers, so a remove followed by an add leaves one
            // subscription each.
            camera.OnRenderPathChanged += this.Camera_OnRenderPathChanged;
            camera.OnCameraOrderChanged += this.Camera_OnCameraOrderChanged;
        }

        /// <inheritdoc />
        public override void RemoveCamera(Camera camera)
        {
            // The context is disposed and cleared before the list entry is removed.
            camera.DrawContext?.Dispose();
            camera.DrawContext = null;

            // Every list entry whose Camera is this camera is a removal target.
            for (int i = 0; i < this.cameraDrawContextList.Count; i++)
            {
                if (this.cameraDrawContextList[i].Camera == camera)
                {
                    this.cameraDrawContextList.RemoveAt(i);
                }
            }

            camera.OnRenderPathChanged -= this.Camera_OnRenderPathChanged;
            camera.OnCameraOrderChanged -= this.Camera_OnCameraOrderChanged;
        }

        /// <summary>
        /// Sends to render all draw components in this context.
        /// </summary>
        /// <param name="cameraContext">The camera context.</param>
        public virtual void RenderSingleCamera(CameraDrawContext cameraContext)
        {
            // A false result skips the whole camera, its shadow passes included, and no command
            // buffer is taken.
            if (!cameraContext.BeforeRender())
            {
                return;
            }

            var graphicsPresenter = this.RenderManager.GraphicsPresenter;
            // One command buffer per camera holds both the shadow passes and the camera pass.
            CommandBuffer cmd = graphicsPresenter.GraphicsCommandQueue.CommandBuffer();
            cmd.Begin();
            // Outer marker named after the camera's owner, closed just before End.
            cmd.BeginDebugMarker(cameraContext.Camera.Owner.Name);

            for (int i = 0; i < cameraContext.CullingResult.VisibleLights.Count; i++)
            {
                Light light = cameraContext.CullingResult.VisibleLights[i];
                // In this class a light has a draw context only while its shadows are on and the
                // device supports shadow maps; otherwise it casts nothing here.
                if (light.LightDrawContext == null || !light.IsShadowEnabled)
                {
                    continue;
                }

                // Non-directional lights whose context already carries the current frame count are
                // not rendered again for a later camera. Directional lights go on, because their
                // cascades are fitted to each camera in ActiveCascade.
                if (light.LightType != LightType.DirectionalLight && Clock.FrameCount == light.LightDrawContext.FrameCount)
                {
                    continue;
                }

                // Marker labelled with the light's type name, closed after the switch.
                cmd.BeginDebugMarker(this.LightTypeNames[(int)light.LightDrawContext.Light.LightType]);
                switch (light.LightType)
                {
                    case LightType.SpotLight:
                        {
                            // Spot lights reserve one slot and render a single view into
                            // framebuffer 0.
                            this.shadowMapProvider.ReserveShadowMapSlots(light, 1);
                            this.shadowMapProvider.NextSpotShadowMapFramebuffer(light.LightDrawContext, 0);

                            var spotLight = light as SpotLight;
                            // The spot light's view projection is refreshed before the provider
                            // reads it for index 0.
                            spotLight.RefreshViewProjection();
                            this.shadowMapProvider.RefreshLightProjection(light.LightDrawContext, 0);

                            // The render call only runs when the light context's BeforeRender
                            // succeeds.
                            if (light.LightDrawContext.BeforeRender())
                            {
                                light.LightDrawContext.Render(cmd);
                            }
                        }

                        break;
                    case LightType.DirectionalLight:
                        {
                            // A negative ShadowMapIndex skips the light's cascades entirely.
                            if (light.LightDrawContext.ShadowMapIndex >= 0)
                            {
                                // When the context's frame count already equals the current frame,
                                // the current directional slice is reset before the cascade slots
                                // are reserved again.
                                if (Clock.FrameCount == light.LightDrawContext.FrameCount)
                                {
                                    this.shadowMapProvider.ResetDirectionalCurrentSlice();
                                }

                                // Reserves NumCascades slots. Each pass k picks cascade k's
                                // framebuffer, fits the cascade to this camera, then refreshes
                                // projection k before rendering.
                                this.shadowMapProvider.ReserveShadowMapSlots(light, ShadowMapProvider.NumCascades);
                                for (int k = 0; k < ShadowMapProvider.NumCascades; k++)
                                {
                                    cmd.BeginDebugMarker(this.CascadeNames[k]);
                                    this.shadowMapProvider.NextDirectionalShadowMapFramebuffer(light.LightDrawContext, k);

                                    var directionalLight = light as DirectionalLight;
                                    directionalLight.ActiveCascade(k, cameraContext.Camera);
                                    this.shadowMapProvider.RefreshLightProjection(light.LightDrawContext, k);

                                    if (light.LightDrawContext.BeforeRender())
                                    {
                                        light.LightDrawContext.Render(cmd);
                                    }

                                    cmd.EndDebugMarker();
                                }
                            }
                        }

                        break;
                    case LightType.PointLight:
                    case LightType.TubeLight:
                    case LightType.RectangleLight:
                    case LightType.DiskLight:
                    case LightType.SphereLight:
                        {
                            this.shadowMapProvider.ReserveShadowMapSlots(light, 6);
                            // Six passes, one per cube face; framebuffer, active face and
                            // projection all use the same index.
                            for (int faceIx = 0; faceIx < 6; faceIx++)
                            {
                                cmd.BeginDebugMarker(this.FaceNames[faceIx]);
                                this.shadowMapProvider.NextPunctualShadowMapFramebuffer(light.LightDrawContext, faceIx);

                                // The as-cast requires every light type in this case group to
                                // derive from CubemapLight.
                                var cubemapLight = light as CubemapLight;
                                cubemapLight.ActiveCubeFace(faceIx);

                                this.shadowMapProvider.RefreshLightProjection(light.LightDrawContext, faceIx);

                                if (light.LightDrawContext.BeforeRender())
                                {
                                    light.LightDrawContext.Render(cmd);
                                }

                                cmd.EndDebugMarker();
                            }
                        }

                        break;
                }

                // Closes the light type marker opened before the switch.
                cmd.EndDebugMarker();
            }

            // The camera pass is recorded after every shadow pass in the same buffer, under a
            // marker named after its render path type.
            cmd.BeginDebugMarker(cameraContext.RenderPath.TypeName);
            cameraContext.Render(cmd);
            cmd.EndDebugMarker();

            cmd.EndDebugMarker();
            // End closes recording before Commit.
            cmd.End();
            cmd.Commit();
        }

        /// <summary>
        /// Raises when camera render path is changed.
        /// </summary>
        /// <param name="sender">The object sender.</param>
        /// <param name="e">The instance of render path.</param>
        private void Camera_OnRenderPathChanged(object sender, RenderPath e)
        {
            var camera = sender as Camera;

            // Sets a new DrawContext with the new RenderPath
            this.RemoveCamera(camera);
            this.AddCamera(camera);
        }

        /// <summary>
        /// Raises when camera order is changed.
        /// </summary>
        /// <param name="sender">The object sender.</param>
        /// <param name="e">The instance of render path.</param>
        private void Camera_OnCameraOrderChanged(object sender, float e)
        {
            // Only reorders; existing draw contexts are kept.
            this.SortDrawContexts();
        }

        /// <summary>
        /// Sorts the draw contexts by camera order.
        /// </summary>
        private void SortDrawContexts()
        {
            this.cameraDrawContextList.Sort(this.CameraOrderComparator);
        }

        /// <summary>
        /// Compares camera order of two camera draw context.
        /// </summary>
        /// <param name="d1">Camera context 1.</param>
        /// <param name="d2">Camera context 2.</param>
        /// <returns>The comparison result.</returns>
        private int CameraOrderComparator(CameraDrawContext d1, CameraDrawContext d2)
        {
            // Ascending order: a camera with order -1 renders before one with order 2.
            return d1.Camera.CameraOrder.CompareTo(d2.Camera.CameraOrder);
        }

        /// <inheritdoc />
        public override void AddLight(Light light)
        {
            // Without shadow map support the light gets no directives, no draw context and no
            // event handler.
            if (!this.RenderManager.GraphicsContext.Capabilities.IsShadowMapSupported)
            {
                return;
            }

            // Type directives are added even when the light's shadows are off.
            this.RefreshLightTypeDirectives(light.LightType);

            if (light.IsShadowEnabled)
            {
                // Each shadow-casting light gets a context and extends the provider's slot count
                // for its type; Light_OnShadowEnabledChanged and RemoveLight undo both together.
                this.CreateLightDrawContext(light);
                this.shadowMapProvider.ExtendShadowMapSlot(light.LightType);
            }

            // Lets later toggles of IsShadowEnabled create or drop the context.
            light.OnShadowEnabledChanged += this.Light_OnShadowEnabledChanged;
        }

        /// <summary>
        /// Refreshes effect list directive for light type
        /// </summary>
        private void RefreshLightTypeDirectives(LightType lightType)
        {
            // Set only when a directive is new, so repeated lights of a known type leave the
            // cameras untouched.
            bool dirty = false;
            switch (lightType)
            {
                case LightType.PointLight:
                    if (!this.additionalEffectDirectives.Contains(POINT_LIGHT))
                    {
                        this.additionalEffectDirectives.Add(POINT_LIGHT);
                        dirty = true;
                    }

                    break;
                case LightType.SpotLight:
                    if (!this.additionalEffectDirectives.Contains(SPOT_LIGHT))
                    {
                        this.additionalEffectDirectives.Add(SPOT_LIGHT);
                        dirty = true;
                    }

                    break;
                case LightType.TubeLight:
                case LightType.RectangleLight:
                case LightType.DiskLight:
                case LightType.SphereLight:
                    if (!this.additionalEffectDirectives.Contains(AREA_LIGHT))
                    {
                        this.additionalEffectDirectives.Add(AREA_LIGHT);
                        dirty = true;
                    }

                    break;
                // Directional lights add no directive.
                default:
                    break;
            }

            if (dirty)
            {
                // Every camera's FrameBufferUpdateCounter is bumped once per newly added
                // directive; RemoveLight never removes directives.
                foreach (Camera camera in this.RenderManager.Cameras)
                {
                    camera.FrameBufferUpdateCounter++;
                }
            }
        }

        /// <summary>
        /// Creates a new LightRenderContext given a Light.
        /// </summary>
        /// <param name="light">The light.</param>
        private void CreateLightDrawContext(Light light)
        {
            // The context comes from the shadow render path and is stored both on the light and in
            // the pipeline's list.
            LightDrawContext newDrawContext = this.lightRenderPath.CreateNewLightDrawContext(this, light);

            light.LightDrawContext = newDrawContext;
            this.lightDrawContextList.Add(newDrawContext);
        }

        /// <summary>
        /// Removes the LightRenderContext from the light.
        /// </summary>
        /// <param name="light">The light.</param>
        private void RemoveLightDrawContext(Light light)
        {
            // A light without a context is left alone, so a second call does nothing.
            if (light.LightDrawContext != null)
            {
                this.lightDrawContextList.Remove(light.LightDrawContext);
                light.LightDrawContext?.Dispose();
                light.LightDrawContext = null;
            }
        }

        /// <summary>
        /// Raises if shadow enabled changed
        /// </summary>
        private void Light_OnShadowEnabledChanged(object sender, bool shadowEnabled)
        {
            var light = sender as Light;

            // Context and slot count change together, so the provider's slot totals follow the
            // lights that cast shadows.
            if (shadowEnabled)
            {
                this.CreateLightDrawContext(light);
                this.shadowMapProvider.ExtendShadowMapSlot(light.LightType);
            }
            else
            {
                this.RemoveLightDrawContext(light);
                this.shadowMapProvider.ReduceShadowMapSlot(light.LightType);
            }
        }

        /// <inheritdoc />
        public override void RemoveLight(Light light)
        {
            // The context is dropped first; the slot is reduced only when shadows are on, matching
            // AddLight, which extended it only in that case.
            this.RemoveLightDrawContext(light);
            light.OnShadowEnabledChanged -= this.Light_OnShadowEnabledChanged;

            if (light.IsShadowEnabled)
            {
                // The provider is null without shadow map support, hence the conditional call.
                this.shadowMapProvider?.ReduceShadowMapSlot(light.LightType);
            }
        }

        /// <inheritdoc />
        protected override void Destroy()
        {
            // Base teardown runs before the shadow path and provider are disposed; the provider
            // may be null.
            base.Destroy();

            this.lightRenderPath?.Dispose();
            this.shadowMapProvider?.Dispose();
        }

        /// <summary>
        /// Loads the DFG Lut texture.
        /// </summary>
        /// <returns>The Lut texture.</returns>
        private Evergine.Common.Graphics.Texture LoadDFGLutTexture()
        {
            // Runs once through the dfgLut lazy, on the first read of DFGLut.
            return this.assetsService.Load<Evergine.Common.Graphics.Texture>(DefaultResourcesIDs.LUTID);
        }

        /// <summary>
        /// Loads the translucency texture.
        /// </summary>
        /// <returns>The translucency texture.</returns>
        private Evergine.Common.Graphics.Texture LoadTranslucencyTexture()
        {
            // Runs once through the translucency lazy, on the first read of Translucency.
            return this.assetsService.Load<Evergine.Common.Graphics.Texture>(DefaultResourcesIDs.Translucency);
        }
    }
}
