/*
 * Builds a sky texture from a set of scattering parameters and the scene's sun direction, and
 * shows it through a material placed on the owner's material component. On attach, one of two
 * texture updaters is chosen by whether compute shaders are supported: the compute one dispatches
 * a compute effect as soon as it is asked to update, while the quad one only raises a flag and
 * draws a single triangle into a render target during the next pre-render callback. Both updaters
 * read the controller's shared parameter struct and sun light and write into one texture that the
 * sky material samples for its whole life. On each update the sun direction is compared with a
 * cached copy; when it changes, the sun light may be recolored from a 128-key curve indexed by sun
 * height, and then the texture is refreshed. Activation fills an empty material slot with the sky
 * material and refills it whenever it becomes empty; deactivation and detach take it out again.
 */
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Animation;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Computes;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Graphics.Materials;
using Evergine.Framework.Managers;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using System;
using System.Diagnostics;

namespace Evergine.Components.Environment
{
    /// <summary>
    /// Compute and render Sun atmosphere
    /// </summary>
    public class AtmosphereController : Behavior
    {
        /// <summary>
        /// Backing value for SunDiskEnabled. True by default, which turns on the "SUNDISK"
        /// directive once the material exists.
        /// </summary>
        private bool sunDiskEnabled = true;
        /// <summary>
        /// Backing value for SunDiskSize. It is copied into the material's SunSize and never goes
        /// into the parameter struct or the texture.
        /// </summary>
        private float sunDiskSize = 0.02f;

        /// <summary>
        /// OnAttached and both updaters use these services without null checks, so they must be
        /// bound before attach runs.
        /// </summary>
        [BindService(true)]
        private AssetsService assetsService = null;

        [BindService(true)]
        private GraphicsContext graphicsContext = null;

        [BindService(true)]
        private GraphicsPresenter graphicsPresenter = null;

        /// <summary>
        /// Every access to this manager goes through a null-conditional. When it or its sun light
        /// is absent, sun tracking stops and the updaters fall back to Vector3.Backward.
        /// </summary>
        [BindSceneManager(false, true)]
        private EnvironmentManager environmentManager = null;

        /// <summary>
        /// The slot on the owning entity that this behavior fills with the sky material and clears
        /// again on deactivate and detach.
        /// </summary>
        [BindComponent(true, true, BindComponentSource.Owner)]
        private Components.Graphics3D.MaterialComponent materialComponent = null;

        /// <summary>
        /// Starts as the zero vector. The first Update that sees a sun light with a nonzero
        /// direction therefore recolors the sun and refreshes the texture.
        /// </summary>
        private Vector3 cachedSunDirection;
        /// <summary>
        /// Null until OnAttached. For that reason the property setters use ?. here: values set
        /// before attach are only stored, and the Update call in OnAttached picks them up.
        /// </summary>
        private AtmosphereTextureUpdater textureUpdater;
        /// <summary>
        /// Stays null when the sky effect fails to load. RefreshSunDiskSize and RefreshSunDiskType
        /// check for that and do nothing.
        /// </summary>
        private AtmosphericMaterial AtmosphericMaterial;

        /// <summary>
        /// A mutable struct held in a field, so the setters below can change its members in place.
        /// Each updater uploads the whole value to constant buffer 1.
        /// </summary>
        private AtmosphereParameters atmosphereParameters;
        public Vector3 RayleighScatteringCoefficient
        {
            get => this.atmosphereParameters.RayleighScatteringCoefficient;

            set
            {
                // Comparing before assigning means that setting the same value again does not
                // start a recompute.
                if (this.atmosphereParameters.RayleighScatteringCoefficient != value)
                {
                    this.atmosphereParameters.RayleighScatteringCoefficient = value;
                    // On the compute path this runs a dispatch right away. On the quad path it
                    // only sets a flag, so several setter calls in one frame lead to a single
                    // redraw.
                    this.textureUpdater?.Update();
                }
            }
        }

        /// <summary>
        /// Like every parameter setter, a change reaches the GPU only through the updater's next
        /// constant buffer upload, not by touching the material.
        /// </summary>
        public float RayleighScaleHeight
        {
            get => this.atmosphereParameters.RayleighScaleHeight;

            set
            {
                if (this.atmosphereParameters.RayleighScaleHeight != value)
                {
                    this.atmosphereParameters.RayleighScaleHeight = value;
                    this.textureUpdater?.Update();
                }
            }
        }

        /// <summary>
        /// Only the struct copy changes. The sun light's own color is written separately, in
        /// Update, when ModifySunColor is on.
        /// </summary>
        public float SunIntensity
        {
            get => this.atmosphereParameters.SunIntensity;

            set
            {
                if (this.atmosphereParameters.SunIntensity != value)
                {
                    this.atmosphereParameters.SunIntensity = value;
                    this.textureUpdater?.Update();
                }
            }
        }

        /// <summary>
        /// With the defaults the atmosphere shell sits 100 km above the surface (6471 - 6371). Each
        /// radius setter stores whatever value it is given.
        /// </summary>
        public float PlanetRadiusInKm
        {
            get => this.atmosphereParameters.PlanetRadiusInKm;
            set
            {
                if (this.atmosphereParameters.PlanetRadiusInKm != value)
                {
                    this.atmosphereParameters.PlanetRadiusInKm = value;
                    this.textureUpdater?.Update();
                }
            }
        }

        /// <summary>
        /// Changing this radius recomputes the texture in the same way as the planet radius does.
        /// </summary>
        public float AtmosphereRadiusInKm
        {
            get => this.atmosphereParameters.AtmosphereRadiusInKm;
            set
            {
                if (this.atmosphereParameters.AtmosphereRadiusInKm != value)
                {
                    this.atmosphereParameters.AtmosphereRadiusInKm = value;
                    this.textureUpdater?.Update();
                }
            }
        }

        /// <summary>
        /// The three Mie properties follow the same compare, store and update pattern as the
        /// Rayleigh ones.
        /// </summary>
        public float MieScatteringCoefficient
        {
            get => this.atmosphereParameters.MieScatteringCoefficient;

            set
            {
                if (this.atmosphereParameters.MieScatteringCoefficient != value)
                {
                    this.atmosphereParameters.MieScatteringCoefficient = value;
                    this.textureUpdater?.Update();
                }
            }
        }

        public float MieScaleHeight
        {
            get => this.atmosphereParameters.MieScaleHeight;

            set
            {
                if (this.atmosphereParameters.MieScaleHeight != value)
                {
                    this.atmosphereParameters.MieScaleHeight = value;
                    this.textureUpdater?.Update();
                }
            }
        }

        /// <summary>
        /// The default is 0.758. The value is passed to the shader as given.
        /// </summary>
        public float MiePreferredScatteringDirection
        {
            get => this.atmosphereParameters.MiePreferredScatteringDirection;

            set
            {
                if (this.atmosphereParameters.MiePreferredScatteringDirection != value)
                {
                    this.atmosphereParameters.MiePreferredScatteringDirection = value;
                    this.textureUpdater?.Update();
                }
            }
        }

        /// <summary>
        /// Gets or sets if sun radiance will be modified using the
        /// atmosphere transmittance.
        /// </summary>
        public bool ModifySunColor { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the sun disk is visible.
        /// </summary>
        public bool SunDiskEnabled
        {
            get => this.sunDiskEnabled;

            set
            {
                if (this.sunDiskEnabled != value)
                {
                    this.sunDiskEnabled = value;
                    // Only the directive list of the material changes. The texture is not
                    // recomputed, because the disk is not part of the parameter struct.
                    this.RefreshSunDiskType();
                }
            }
        }

        /// <summary>
        /// Gets or sets the sun disk size.
        /// </summary>
        public float SunDiskSize
        {
            get => this.sunDiskSize;
            set
            {
                if (this.sunDiskSize != value)
                {
                    this.sunDiskSize = value;
                    // Only the material's SunSize changes, so resizing the disk costs no texture
                    // update.
                    this.RefreshSunDiskSize();
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AtmosphereController" /> class.
        /// </summary>
        public AtmosphereController()
        {
            this.Family = FamilyType.RenderSetup;
            // AtmosphereParameters is a struct, so this assignment copies Default. Later edits to
            // this instance never change the shared default.
            this.atmosphereParameters = AtmosphereParameters.Default;
        }

        /// <inheritdoc />
        protected override bool OnAttached()
        {
            var result = base.OnAttached();
            // The updater is set up only when base attach succeeded, and every later step depends
            // on result staying true.
            if (result)
            {
                // Create updater
                if (this.graphicsContext.Capabilities.IsComputeShaderSupported)
                {
                    this.textureUpdater = new ComputeAtmosphereTextureUpdater(this);
                    // Initialize returns false when its effect is not found. Attach then fails and
                    // no material is created.
                    result = this.textureUpdater.Initialize();
                }
                else
                {
                    this.textureUpdater = new QuadAtmosphereTextureUpdater(this);
                    result = this.textureUpdater.Initialize();
                }
            }

            if (result)
            {
                // The compute path fills the texture here. The quad path only flags the request,
                // so its texture is drawn at the first pre-render after attach.
                this.textureUpdater.Update();

                // Without the sky effect nothing can be shown, so attach reports failure further
                // down.
                var atmosphericEffect = this.assetsService.Load<Effect>(DefaultResourcesIDs.AtmosphericEffectID);
                if (atmosphericEffect != null)
                {
                    var layerDescription = this.assetsService.Load<RenderLayerDescription>(DefaultResourcesIDs.SkyboxRenderLayerID);
                    var sampler = this.assetsService.Load<SamplerState>(DefaultResourcesIDs.LinearClampSamplerID);

                    // The material holds the updater's texture object. Later updates write into
                    // that same texture, so the material never needs rebinding.
                    this.AtmosphericMaterial = new AtmosphericMaterial(atmosphericEffect)
                    {
                        Texture = this.textureUpdater.Texture,
                        TextureSampler = sampler,
                        LayerDescription = layerDescription,
                    };

                    // Setter calls made before attach returned early because the material was
                    // still null, so the current disk state is applied here.
                    this.RefreshSunDiskType();
                    this.RefreshSunDiskSize();
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }

        /// <inheritdoc/>
        protected override void OnActivated()
        {
            base.OnActivated();
            // An empty slot gets the sky material. A material that was already assigned is kept.
            if (this.materialComponent.Material == null)
            {
                this.materialComponent.Material = this.AtmosphericMaterial.Material;
            }

            // From now on, whenever the slot changes and ends up empty, the handler puts the sky
            // material back.
            this.materialComponent.ChangedMaterial += this.MaterialComponent_ChangedMaterial;
        }

         /// <inheritdoc/>
        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            // The handler is removed before the slot is cleared. Otherwise a handler that sees an
            // empty slot would put the sky material straight back.
            this.materialComponent.ChangedMaterial -= this.MaterialComponent_ChangedMaterial;
            // The slot is cleared only if it still holds the sky material, so a material set by
            // someone else survives deactivation.
            if (this.materialComponent.Material == this.AtmosphericMaterial.Material)
            {
                this.materialComponent.Material = null;
            }
        }

        /// <inheritdoc />
        protected override void OnDetached()
        {
            // Unlike OnDeactivated, this clears the slot whatever it holds, before the material
            // and texture are disposed.
            this.materialComponent.Material = null;

            // The material that samples the texture is released before the updater that owns the
            // texture.
            this.AtmosphericMaterial?.Dispose();
            this.textureUpdater?.Dispose();
            base.OnDetached();
        }

        /// <inheritdoc />
        protected override void Update(TimeSpan gameTime)
        {
            // With no sun light nothing is tracked, and the texture keeps its last computed state.
            if (this.environmentManager?.SunLight != null)
            {
                // Exact vector equality is used, so any change in direction, however small,
                // triggers the recolor and the recompute.
                if (this.cachedSunDirection != this.environmentManager.SunLight.Direction)
                {
                    this.cachedSunDirection = this.environmentManager.SunLight.Direction;

                    if (this.ModifySunColor)
                    {
                        // The direction is negated here and in both updaters, so the code treats
                        // it as pointing away from the sun. A sun straight overhead, with
                        // direction (0, -1, 0), gives height 1 and the last key's color; a
                        // direction with Y = 0 gives height 0 and key 0, which is black; Y = -0.5
                        // gives 0.5, which lies between key 63 (0.496) and key 64 (0.504).
                        var sunHeight = -this.cachedSunDirection.Y;
                        LinearColor color = default;
                        // The curve writes its Vector3 through a ref to the color's RGB view, so
                        // the three key components become the sun's red, green and blue.
                        sunColorCurve.Value.GetValue(sunHeight, ref color.AsVector3);
                        // This replaces whatever color the light had, each time the direction
                        // changes while ModifySunColor is true.
                        this.environmentManager.SunLight.LinearColor = color;
                    }

                    // The texture depends on the sun direction, so it is refreshed after every
                    // change the cache detects.
                    this.textureUpdater.Update();
                }
            }
        }

        private void RefreshSunDiskSize()
        {
            // The material is null before attach or after a failed effect load. The stored size is
            // applied later by OnAttached.
            if (this.AtmosphericMaterial is null)
            {
                return;
            }

            this.AtmosphericMaterial.SunSize = this.sunDiskSize;
        }

        private void RefreshSunDiskType()
        {
            if (this.AtmosphericMaterial is null)
            {
                return;
            }

            // Enabling the disk sets exactly one directive, "SUNDISK". Disabling it sets an empty
            // list, which clears every directive on this material.
            if (this.sunDiskEnabled)
            {
                this.AtmosphericMaterial.ActiveDirectivesNames = new[] { "SUNDISK" };
            }
            else
            {
                this.AtmosphericMaterial.ActiveDirectivesNames = Array.Empty<string>();
            }
        }

        private void MaterialComponent_ChangedMaterial(object sender, Material e)
        {
            // The sender and the event argument are ignored. The slot is read again, and only an
            // empty slot is filled.
            if (this.materialComponent.Material == null)
            {
                this.materialComponent.Material = this.AtmosphericMaterial.Material;
            }
        }

        #region Internal declarations

        /// <summary>
        /// Built once on first access and shared by all controllers through this static field.
        /// Lazy's default mode makes the first build thread-safe.
        /// </summary>
        private static readonly Lazy<AnimationCurve<Vector3>> sunColorCurve = new Lazy<AnimationCurve<Vector3>>(CreateSunCurve);

        /// <summary>
        /// The whole struct is copied into a constant buffer by SetBufferData. Its member order and
        /// types must therefore match the layout the atmosphere shaders read.
        /// </summary>
        private struct AtmosphereParameters
        {
            public Vector3 RayleighScatteringCoefficient;
            public float RayleighScaleHeight;
            public float SunIntensity;
            public float PlanetRadiusInKm;
            public float AtmosphereRadiusInKm;
            public float MieScatteringCoefficient;
            public float MieScaleHeight;
            public float MiePreferredScatteringDirection;

            /// <summary>
            /// A static mutable value. Every controller takes its own copy of it in the
            /// constructor.
            /// </summary>
            public static AtmosphereParameters Default = new AtmosphereParameters
            {
                RayleighScatteringCoefficient = new Vector3(5.5f, 13.0f, 22.4f), // In unit of km-1
                RayleighScaleHeight = 8000.0f,
                SunIntensity = 22.0f,
                PlanetRadiusInKm = 6371,
                AtmosphereRadiusInKm = 6471,
                MieScatteringCoefficient = 21.0f,
                MieScaleHeight = 1200.0f,
                MiePreferredScatteringDirection = 0.758f,
            };
        }

        /// <summary>
        /// Base type for the two texture writers. Initialize must succeed before Texture is valid
        /// or Update is called, and disposal releases the texture.
        /// </summary>
        private abstract class AtmosphereTextureUpdater : DisposableObject
        {
            /// <summary>
            /// A nested class, so the updaters can reach the controller's private services, its sun
            /// manager and the parameter struct through this reference.
            /// </summary>
            protected readonly AtmosphereController Controller;
            /// <summary>
            /// A 2:1 texture, 1024 by 512. The compute path divides each side by 8 to get its group
            /// counts.
            /// </summary>
            protected static readonly System.Drawing.Size DefaultSize = new System.Drawing.Size(width: 1024, height: 512);

            public abstract Texture Texture { get; }

            /// <summary>
            /// Raised synchronously, with the current texture as the argument, by
            /// FireOnTextureUpdated. The null-conditional makes a call with no subscribers do
            /// nothing.
            /// </summary>
            public event EventHandler<Texture> OnTextureUpdated;

            public AtmosphereTextureUpdater(AtmosphereController controller)
            {
                this.Controller = controller;
            }

            public abstract bool Initialize();

            public abstract void Update();

            protected void FireOnTextureUpdated()
            {
                this.OnTextureUpdated?.Invoke(this, this.Texture);
            }
        }

        /// <summary>
        /// Writer used when compute shaders are unavailable. It records one draw of three vertices
        /// into a render-target texture during the render manager's pre-render event.
        /// </summary>
        private class QuadAtmosphereTextureUpdater : AtmosphereTextureUpdater
        {
            /// <summary>
            /// The one pass name used both to fetch the material's resource set and to look up the
            /// effect technique.
            /// </summary>
            private const string DefaultPass = "Default";
            private AtmosphericQuadMaterial atmosphereQuadMaterial;
            private Texture texture;
            private FrameBuffer frameBuffer;
            private GraphicsPipelineState pipelineState;
            private ResourceSet resourceSet;
            /// <summary>
            /// No clear takes place when the render pass starts. The draw, with opaque blending,
            /// overwrites the texels it covers, and all other texels keep their old contents.
            /// </summary>
            private static ClearValue clearValue = new ClearValue
            {
                Flags = ClearFlags.None,
            };

            private Viewport[] viewport;
            /// <summary>
            /// Set by Update and cleared after a redraw has been committed. Requests made between
            /// two pre-render events are merged into one.
            /// </summary>
            private bool requestUpdate;

            public override Texture Texture => this.texture;

            public QuadAtmosphereTextureUpdater(AtmosphereController controller)
                : base(controller)
            {
            }

            public override bool Initialize()
            {
                var atmosphericQuadEffect = this.Controller.assetsService.Load<Effect>(DefaultResourcesIDs.AtmosphericQuadEffectID);
                // A false result makes the controller's OnAttached fail. No texture or pipeline is
                // created in that case.
                if (atmosphericQuadEffect == null)
                {
                    Trace.TraceWarning("AtmosphericQuadEffect effect not found");
                    return false;
                }

                // R11G11B10 float keeps values above 1 in three channels with no alpha. The
                // render-target and shader-resource flags let the quad pass draw into the texture
                // and the sky material sample it.
                var textureDescription = new TextureDescription
                {
                    Type = TextureType.Texture2D,
                    Format = PixelFormat.R11G11B10_Float,
                    Width = (uint)DefaultSize.Width,
                    Height = (uint)DefaultSize.Height,
                    Depth = 1,
                    ArraySize = 1,
                    Flags = TextureFlags.ShaderResource | TextureFlags.RenderTarget,
                    CpuAccess = ResourceCpuAccess.None,
                    MipLevels = 1,
                    Usage = ResourceUsage.Default,
                    SampleCount = TextureSampleCount.None,
                };

                // Under WebGPU both updaters switch to a four-channel 16-bit float format, so code
                // reading this texture cannot assume the packed format.
                if (this.Controller.graphicsContext.BackendType == GraphicsBackend.WebGPU)
                {
                    textureDescription.Format = PixelFormat.R16G16B16A16_Float;
                }

                this.texture = this.Controller.graphicsContext.Factory.CreateTexture(ref textureDescription);

                var framebufferAttachment = new FrameBufferAttachment(this.texture);
                // The framebuffer has no depth attachment (null) and one color target, the texture
                // itself.
                this.frameBuffer = this.Controller.graphicsContext.Factory.CreateFrameBuffer(null, new[] { framebufferAttachment });

                var renderLayerDescription = this.Controller.assetsService.Load<RenderLayerDescription>(DefaultResourcesIDs.OpaqueRenderLayerID);

                this.atmosphereQuadMaterial = new AtmosphericQuadMaterial(atmosphericQuadEffect);
                this.atmosphereQuadMaterial.LayerDescription = renderLayerDescription;
                // The directive is chosen before the resources and the technique are fetched,
                // because the technique lookup below takes the active directive list as a key.
                if (this.frameBuffer.RequireFlipProjection)
                {
                    this.atmosphereQuadMaterial.ActiveDirectivesNames = new[] { "FLIPPROJECTION" };
                }
                else
                {
                    this.atmosphereQuadMaterial.ActiveDirectivesNames = Array.Empty<string>();
                }

                var materialResources = this.atmosphereQuadMaterial.GetMaterialPassResources(DefaultPass);
                // Fetched once and reused for every redraw. Later parameter changes go through
                // constant buffer uploads, not through new resource sets.
                this.resourceSet = materialResources.ResourceSet;

                var graphicsShaderState = atmosphericQuadEffect.GetEffectTechnique(DefaultPass, this.atmosphereQuadMaterial.ActiveDirectivesNames).ShaderStateDescription as GraphicsShaderStateDescription;
                // With no input layouts there is no vertex buffer. Culling, depth testing and
                // blending are off, so the shader's output is written straight into the texture.
                var graphicsPipelineDescription = new GraphicsPipelineDescription
                {
                    PrimitiveTopology = PrimitiveTopology.TriangleList,
                    InputLayouts = null,
                    ResourceLayouts = new ResourceLayout[] { materialResources.ResourceLayout },
                    Shaders = graphicsShaderState,
                    RenderStates = new RenderStateDescription
                    {
                        RasterizerState = RasterizerStates.None,
                        BlendState = BlendStates.Opaque,
                        DepthStencilState = DepthStencilStates.None,
                    },
                    Outputs = this.frameBuffer.OutputDescription,
                };

                // Built once, from the framebuffer's output description, so it stays tied to this
                // texture's format.
                this.pipelineState = this.Controller.graphicsContext.Factory.CreateGraphicsPipeline(ref graphicsPipelineDescription);
                // A viewport covering the whole texture, 1024 by 512 at the default size, with
                // depth range 0 to 1.
                this.viewport = new Viewport[] { new Viewport(0, 0, this.texture.Description.Width, this.texture.Description.Height, 0, 1) };

                // This subscription drives all quad-path rendering. Destroy removes it.
                this.Controller.Managers.RenderManager.OnPreRender += this.RenderManager_OnPreRender;

                return true;
            }

            private void RenderManager_OnPreRender(object sender, EventArgs e)
            {
                // Returning early on most frames means a redraw happens only after a parameter
                // change, a sun movement or the first Update.
                if (!this.requestUpdate)
                {
                    return;
                }

                // Uses the same negated direction and the same Vector3.Backward fallback as the
                // compute path, so both paths see the same sun.
                this.atmosphereQuadMaterial.SunDirection = this.Controller.environmentManager?.SunLight != null ? -this.Controller.environmentManager.SunLight.Direction : Vector3.Backward;
                // The whole parameter struct is uploaded to constant buffer 1 on every redraw,
                // after any number of property changes.
                this.atmosphereQuadMaterial.Material.CBuffers[1].SetBufferData(this.Controller.atmosphereParameters);

                // Create command buffer to render atmospheric
                var commandBuffer = this.Controller.graphicsPresenter.GraphicsCommandQueue.CommandBuffer();
                commandBuffer.Begin();

                // Prepare runs after the sun direction and parameters are set and before the
                // render pass begins, so this command buffer carries the current values.
                this.atmosphereQuadMaterial.Prepare(commandBuffer);

                var renderPassDescription = new RenderPassDescription(this.frameBuffer, clearValue);
                commandBuffer.BeginRenderPass(ref renderPassDescription);

                commandBuffer.SetViewports(this.viewport);
                commandBuffer.SetGraphicsPipelineState(this.pipelineState);
                commandBuffer.SetResourceSet(this.resourceSet);

                // Three vertices without a vertex buffer give one triangle, whose positions come
                // from the shader.
                commandBuffer.Draw(3);

                commandBuffer.EndRenderPass();
                commandBuffer.End();

                // Committing submits the recorded pass to the presenter's command queue.
                commandBuffer.Commit();

                // The flag is cleared only after the commit, so an early return above leaves any
                // pending request in place.
                this.requestUpdate = false;
            }

            public override void Update()
            {
                // Nothing is drawn here, and the texture is not current until the next pre-render
                // event.
                this.requestUpdate = true;
            }

            protected override void Destroy()
            {
                // Unsubscribing first stops any later pre-render from touching resources that are
                // released below.
                this.Controller.Managers.RenderManager.OnPreRender -= this.RenderManager_OnPreRender;

                this.atmosphereQuadMaterial?.Dispose();
                this.texture?.Dispose();
                this.frameBuffer?.Dispose();
            }
        }

        /// <summary>
        /// Writer used on compute-capable devices. It fills the texture directly each time Update
        /// is called.
        /// </summary>
        private class ComputeAtmosphereTextureUpdater : AtmosphereTextureUpdater
        {
            private AtmosphereCompute atmosphereCompute;
            private Texture texture;
            public override Texture Texture => this.texture;

            public ComputeAtmosphereTextureUpdater(AtmosphereController controller)
               : base(controller)
            {
            }

            public override bool Initialize()
            {
                var atmosphericComputeEffect = this.Controller.assetsService.Load<Effect>(DefaultResourcesIDs.ComputeAtmosphereID);
                if (atmosphericComputeEffect == null)
                {
                    Trace.TraceWarning("AtmosphereCompute effect not found");
                    return false;
                }

                // The compute wrapper is created before the texture. Its Output is assigned once
                // the texture exists.
                this.atmosphereCompute = new AtmosphereCompute(atmosphericComputeEffect);

                // The unordered-access flag lets the compute shader write the texture, and the
                // shader-resource flag lets the sky material sample it. No render-target flag is
                // needed here.
                var textureDescription = new TextureDescription
                {
                    Type = TextureType.Texture2D,
                    Format = PixelFormat.R11G11B10_Float,
                    Width = (uint)DefaultSize.Width,
                    Height = (uint)DefaultSize.Height,
                    Depth = 1,
                    ArraySize = 1,
                    Flags = TextureFlags.UnorderedAccess | TextureFlags.ShaderResource,
                    CpuAccess = ResourceCpuAccess.None,
                    MipLevels = 1,
                    Usage = ResourceUsage.Default,
                    SampleCount = TextureSampleCount.None,
                };

                if (this.Controller.graphicsContext.BackendType == GraphicsBackend.WebGPU)
                {
                    textureDescription.Format = PixelFormat.R16G16B16A16_Float;
                }

                this.texture = this.Controller.graphicsContext.Factory.CreateTexture(ref textureDescription);
                // Output is assigned once. Every later dispatch writes into this same texture.
                this.atmosphereCompute.Output = this.texture;

                return true;
            }

            public override void Update()
            {
                this.atmosphereCompute.SunDirection = this.Controller.environmentManager?.SunLight != null ? -this.Controller.environmentManager.SunLight.Direction : Vector3.Backward;
                // Like the quad path, the whole struct goes to constant buffer 1, here on the
                // compute task.
                this.atmosphereCompute.ComputeTask.CBuffers[1].SetBufferData(this.Controller.atmosphereParameters);

                // One group per 8 by 8 tile. With the 1024 by 512 default this is 128 by 64
                // groups, and integer division drops any remainder for sizes that are not
                // multiples of 8.
                uint groupCountX = this.texture.Description.Width / 8;
                uint groupCountY = this.texture.Description.Height / 8;

                // Unlike the quad path, the dispatch is issued right away, inside the caller's
                // Update or setter call.
                this.atmosphereCompute.Run(groupCountX, groupCountY, 1);

                // Subscribers receive the same texture instance every time. Only its contents
                // change.
                this.FireOnTextureUpdated();
            }

            protected override void Destroy()
            {
                // The compute task is released before the texture it writes to.
                this.atmosphereCompute?.Dispose();

                this.texture?.Dispose();
            }
        }

        /// <summary>
        /// The sun color curve, built once through the lazy field. It has 128 evenly spaced keys
        /// over time 0 to 1, and key i sits at time i/127, so key 1 is at about 0.007874 and key 64
        /// at about 0.503937.
        /// </summary>
        private static AnimationCurve<Vector3> CreateSunCurve()
        {
            // The range 0 to 1 matches the sun heights Update passes in while the sun is above the
            // horizon, where height is the negated Y of the light direction.
            var curve = new AnimationCurve<Vector3>
            {
                StartTime = 0,
                EndTime = 1,
            };

            curve.Duration = 1;
            // The keyframe array is sized from KeyCount, so the two always agree, and every index
            // from 0 to 127 is assigned below.
            curve.KeyCount = 128;
            curve.Keyframes = new AnimationKeyframe<Vector3>[curve.KeyCount];
            // Key 0 is all zeros, so a sun exactly at the horizon gives the light a black color.
            curve.Keyframes[0] = new AnimationKeyframe<Vector3>()
            {
                Time = 0f,
                Value = new Vector3(0f, 0f, 0f),
            };
            // The first nonzero key. Its red component is far larger than its green and blue ones,
            // and all three rise from key to key after this.
            curve.Keyframes[1] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.007874016f,
                Value = new Vector3(0.21386719f, 0.034423828f, 0.0008006096f),
            };
            curve.Keyframes[2] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.015748031f,
                Value = new Vector3(0.3005371f, 0.067871094f, 0.003627777f),
            };
            curve.Keyframes[3] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.023622047f,
                Value = new Vector3(0.37524414f, 0.10803223f, 0.010276794f),
            };
            curve.Keyframes[4] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.031496063f,
                Value = new Vector3(0.43920898f, 0.15148926f, 0.021759033f),
            };
            curve.Keyframes[5] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.03937008f,
                Value = new Vector3(0.4934082f, 0.19567871f, 0.03805542f),
            };
            curve.Keyframes[6] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.047244094f,
                Value = new Vector3(0.5395508f, 0.2388916f, 0.05847168f),
            };
            curve.Keyframes[7] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.05511811f,
                Value = new Vector3(0.5786133f, 0.27954102f, 0.081848145f),
            };
            curve.Keyframes[8] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.062992126f,
                Value = new Vector3(0.61279297f, 0.31835938f, 0.10723877f),
            };
            curve.Keyframes[9] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.070866145f,
                Value = new Vector3(0.64208984f, 0.35424805f, 0.13366699f),
            };
            curve.Keyframes[10] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.07874016f,
                Value = new Vector3(0.66748047f, 0.3869629f, 0.16040039f),
            };
            curve.Keyframes[11] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.08661418f,
                Value = new Vector3(0.6899414f, 0.41796875f, 0.18701172f),
            };
            curve.Keyframes[12] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.09448819f,
                Value = new Vector3(0.70947266f, 0.44604492f, 0.21313477f),
            };
            curve.Keyframes[13] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.10236221f,
                Value = new Vector3(0.7265625f, 0.4716797f, 0.23840332f),
            };
            curve.Keyframes[14] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.11023622f,
                Value = new Vector3(0.7421875f, 0.49536133f, 0.2626953f),
            };
            curve.Keyframes[15] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.11811024f,
                Value = new Vector3(0.75634766f, 0.51708984f, 0.2861328f),
            };
            curve.Keyframes[16] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.12598425f,
                Value = new Vector3(0.76904297f, 0.5371094f, 0.30810547f),
            };
            curve.Keyframes[17] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.13385826f,
                Value = new Vector3(0.78027344f, 0.55615234f, 0.32958984f),
            };
            curve.Keyframes[18] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.14173229f,
                Value = new Vector3(0.79052734f, 0.57373047f, 0.34960938f),
            };
            curve.Keyframes[19] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.1496063f,
                Value = new Vector3(0.7993164f, 0.58984375f, 0.36865234f),
            };
            curve.Keyframes[20] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.15748031f,
                Value = new Vector3(0.80810547f, 0.6044922f, 0.3869629f),
            };
            curve.Keyframes[21] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.16535433f,
                Value = new Vector3(0.81640625f, 0.61816406f, 0.40405273f),
            };
            curve.Keyframes[22] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.17322835f,
                Value = new Vector3(0.8232422f, 0.63134766f, 0.42041016f),
            };
            curve.Keyframes[23] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.18110237f,
                Value = new Vector3(0.8300781f, 0.6430664f, 0.4362793f),
            };
            curve.Keyframes[24] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.18897638f,
                Value = new Vector3(0.8359375f, 0.65478516f, 0.45092773f),
            };
            curve.Keyframes[25] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.19685039f,
                Value = new Vector3(0.8417969f, 0.66503906f, 0.46484375f),
            };
            curve.Keyframes[26] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.20472442f,
                Value = new Vector3(0.84716797f, 0.67529297f, 0.47827148f),
            };
            curve.Keyframes[27] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.21259843f,
                Value = new Vector3(0.8520508f, 0.6845703f, 0.49072266f),
            };
            curve.Keyframes[28] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.22047244f,
                Value = new Vector3(0.8569336f, 0.6928711f, 0.5029297f),
            };
            curve.Keyframes[29] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.22834645f,
                Value = new Vector3(0.86083984f, 0.70166016f, 0.51464844f),
            };
            curve.Keyframes[30] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.23622048f,
                Value = new Vector3(0.8652344f, 0.70947266f, 0.5253906f),
            };
            curve.Keyframes[31] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.24409449f,
                Value = new Vector3(0.86865234f, 0.7167969f, 0.53564453f),
            };
            // Key 32, at about a quarter of full height. The blue component is still well below
            // red, so the light stays tinted here.
            curve.Keyframes[32] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.2519685f,
                Value = new Vector3(0.8725586f, 0.7236328f, 0.54589844f),
            };
            curve.Keyframes[33] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.25984251f,
                Value = new Vector3(0.8754883f, 0.73046875f, 0.5551758f),
            };
            curve.Keyframes[34] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.26771653f,
                Value = new Vector3(0.87890625f, 0.7368164f, 0.56396484f),
            };
            curve.Keyframes[35] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.27559054f,
                Value = new Vector3(0.88183594f, 0.7426758f, 0.5732422f),
            };
            curve.Keyframes[36] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.28346458f,
                Value = new Vector3(0.8847656f, 0.74853516f, 0.58154297f),
            };
            curve.Keyframes[37] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.2913386f,
                Value = new Vector3(0.8876953f, 0.75390625f, 0.58935547f),
            };
            curve.Keyframes[38] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.2992126f,
                Value = new Vector3(0.8901367f, 0.75878906f, 0.59716797f),
            };
            curve.Keyframes[39] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.30708662f,
                Value = new Vector3(0.8925781f, 0.76416016f, 0.6044922f),
            };
            curve.Keyframes[40] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.31496063f,
                Value = new Vector3(0.89501953f, 0.76904297f, 0.6113281f),
            };
            curve.Keyframes[41] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.32283464f,
                Value = new Vector3(0.89697266f, 0.7729492f, 0.6176758f),
            };
            curve.Keyframes[42] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.33070865f,
                Value = new Vector3(0.8989258f, 0.77734375f, 0.6245117f),
            };
            curve.Keyframes[43] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.33858266f,
                Value = new Vector3(0.9013672f, 0.78125f, 0.6308594f),
            };
            curve.Keyframes[44] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.3464567f,
                Value = new Vector3(0.9033203f, 0.78564453f, 0.63671875f),
            };
            curve.Keyframes[45] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.35433072f,
                Value = new Vector3(0.90478516f, 0.7895508f, 0.6425781f),
            };
            curve.Keyframes[46] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.36220473f,
                Value = new Vector3(0.9067383f, 0.79296875f, 0.6479492f),
            };
            curve.Keyframes[47] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.37007874f,
                Value = new Vector3(0.9082031f, 0.7963867f, 0.6533203f),
            };
            curve.Keyframes[48] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.37795275f,
                Value = new Vector3(0.91015625f, 0.7998047f, 0.6586914f),
            };
            curve.Keyframes[49] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.38582677f,
                Value = new Vector3(0.9116211f, 0.8027344f, 0.6635742f),
            };
            curve.Keyframes[50] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.39370078f,
                Value = new Vector3(0.91308594f, 0.80615234f, 0.66845703f),
            };
            curve.Keyframes[51] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.4015748f,
                Value = new Vector3(0.9145508f, 0.80908203f, 0.67285156f),
            };
            curve.Keyframes[52] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.40944883f,
                Value = new Vector3(0.91552734f, 0.8120117f, 0.6777344f),
            };
            curve.Keyframes[53] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.41732284f,
                Value = new Vector3(0.9169922f, 0.8144531f, 0.6821289f),
            };
            curve.Keyframes[54] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.42519686f,
                Value = new Vector3(0.91796875f, 0.81689453f, 0.68603516f),
            };
            curve.Keyframes[55] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.43307087f,
                Value = new Vector3(0.9194336f, 0.81933594f, 0.6894531f),
            };
            curve.Keyframes[56] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.44094488f,
                Value = new Vector3(0.92089844f, 0.8222656f, 0.6933594f),
            };
            curve.Keyframes[57] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.4488189f,
                Value = new Vector3(0.921875f, 0.82421875f, 0.6972656f),
            };
            curve.Keyframes[58] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.4566929f,
                Value = new Vector3(0.92285156f, 0.82666016f, 0.7011719f),
            };
            curve.Keyframes[59] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.46456692f,
                Value = new Vector3(0.9238281f, 0.82910156f, 0.70458984f),
            };
            curve.Keyframes[60] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.47244096f,
                Value = new Vector3(0.9248047f, 0.8310547f, 0.7080078f),
            };
            curve.Keyframes[61] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.48031497f,
                Value = new Vector3(0.92578125f, 0.8330078f, 0.7114258f),
            };
            curve.Keyframes[62] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.48818898f,
                Value = new Vector3(0.9267578f, 0.83496094f, 0.71435547f),
            };
            curve.Keyframes[63] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.496063f,
                Value = new Vector3(0.9277344f, 0.83691406f, 0.71728516f),
            };
            // Key 64, just past the midpoint, reached by a sun height of about 0.504. From here on
            // each channel changes only a little per key.
            curve.Keyframes[64] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.503937f,
                Value = new Vector3(0.92822266f, 0.8388672f, 0.72021484f),
            };
            curve.Keyframes[65] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.511811f,
                Value = new Vector3(0.9291992f, 0.8408203f, 0.72265625f),
            };
            curve.Keyframes[66] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.51968503f,
                Value = new Vector3(0.9301758f, 0.84228516f, 0.72558594f),
            };
            curve.Keyframes[67] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.52755904f,
                Value = new Vector3(0.93115234f, 0.8442383f, 0.7285156f),
            };
            curve.Keyframes[68] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.53543305f,
                Value = new Vector3(0.9316406f, 0.8457031f, 0.73095703f),
            };
            curve.Keyframes[69] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.54330707f,
                Value = new Vector3(0.9326172f, 0.84716797f, 0.7338867f),
            };
            curve.Keyframes[70] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.5511811f,
                Value = new Vector3(0.93310547f, 0.8486328f, 0.7363281f),
            };
            curve.Keyframes[71] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.5590551f,
                Value = new Vector3(0.93359375f, 0.85009766f, 0.73876953f),
            };
            curve.Keyframes[72] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.56692916f,
                Value = new Vector3(0.9345703f, 0.8515625f, 0.74072266f),
            };
            curve.Keyframes[73] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.5748032f,
                Value = new Vector3(0.9350586f, 0.85302734f, 0.7426758f),
            };
            curve.Keyframes[74] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.5826772f,
                Value = new Vector3(0.9355469f, 0.8540039f, 0.7446289f),
            };
            curve.Keyframes[75] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.5905512f,
                Value = new Vector3(0.93603516f, 0.85546875f, 0.7470703f),
            };
            curve.Keyframes[76] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.5984252f,
                Value = new Vector3(0.93652344f, 0.8564453f, 0.74902344f),
            };
            curve.Keyframes[77] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.6062992f,
                Value = new Vector3(0.9370117f, 0.85791016f, 0.75097656f),
            };
            curve.Keyframes[78] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.61417323f,
                Value = new Vector3(0.9375f, 0.8588867f, 0.7529297f),
            };
            curve.Keyframes[79] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.62204725f,
                Value = new Vector3(0.9379883f, 0.8598633f, 0.75439453f),
            };
            curve.Keyframes[80] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.62992126f,
                Value = new Vector3(0.93847656f, 0.86083984f, 0.75634766f),
            };
            curve.Keyframes[81] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.63779527f,
                Value = new Vector3(0.93896484f, 0.8623047f, 0.7583008f),
            };
            curve.Keyframes[82] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.6456693f,
                Value = new Vector3(0.9394531f, 0.86328125f, 0.7597656f),
            };
            curve.Keyframes[83] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.6535433f,
                Value = new Vector3(0.9399414f, 0.8642578f, 0.76123047f),
            };
            curve.Keyframes[84] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.6614173f,
                Value = new Vector3(0.9404297f, 0.8647461f, 0.7626953f),
            };
            curve.Keyframes[85] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.6692913f,
                Value = new Vector3(0.94091797f, 0.86572266f, 0.76416016f),
            };
            curve.Keyframes[86] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.6771653f,
                Value = new Vector3(0.94140625f, 0.8666992f, 0.765625f),
            };
            curve.Keyframes[87] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.68503934f,
                Value = new Vector3(0.94140625f, 0.8676758f, 0.76708984f),
            };
            curve.Keyframes[88] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.6929134f,
                Value = new Vector3(0.94189453f, 0.86816406f, 0.7685547f),
            };
            curve.Keyframes[89] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.7007874f,
                Value = new Vector3(0.9423828f, 0.8691406f, 0.77001953f),
            };
            curve.Keyframes[90] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.70866144f,
                Value = new Vector3(0.9428711f, 0.8696289f, 0.7709961f),
            };
            curve.Keyframes[91] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.71653545f,
                Value = new Vector3(0.9433594f, 0.87060547f, 0.77246094f),
            };
            curve.Keyframes[92] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.72440946f,
                Value = new Vector3(0.94384766f, 0.87109375f, 0.7734375f),
            };
            curve.Keyframes[93] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.7322835f,
                Value = new Vector3(0.94384766f, 0.8720703f, 0.77441406f),
            };
            curve.Keyframes[94] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.7401575f,
                Value = new Vector3(0.94433594f, 0.8725586f, 0.7758789f),
            };
            curve.Keyframes[95] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.7480315f,
                Value = new Vector3(0.94433594f, 0.87353516f, 0.77685547f),
            };
            // Key 96, at about three quarters of full height. The values have nearly levelled off.
            curve.Keyframes[96] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.7559055f,
                Value = new Vector3(0.9448242f, 0.87402344f, 0.77783203f),
            };
            curve.Keyframes[97] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.7637795f,
                Value = new Vector3(0.9453125f, 0.8745117f, 0.7788086f),
            };
            curve.Keyframes[98] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.77165353f,
                Value = new Vector3(0.9453125f, 0.8754883f, 0.77978516f),
            };
            curve.Keyframes[99] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.77952754f,
                Value = new Vector3(0.9458008f, 0.87597656f, 0.7807617f),
            };
            curve.Keyframes[100] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.78740156f,
                Value = new Vector3(0.9458008f, 0.87646484f, 0.7817383f),
            };
            curve.Keyframes[101] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.79527557f,
                Value = new Vector3(0.9458008f, 0.8769531f, 0.78271484f),
            };
            curve.Keyframes[102] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.8031496f,
                Value = new Vector3(0.94628906f, 0.8774414f, 0.7832031f),
            };
            curve.Keyframes[103] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.8110236f,
                Value = new Vector3(0.94628906f, 0.8779297f, 0.7841797f),
            };
            curve.Keyframes[104] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.81889766f,
                Value = new Vector3(0.94677734f, 0.87841797f, 0.78466797f),
            };
            curve.Keyframes[105] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.8267717f,
                Value = new Vector3(0.94677734f, 0.87890625f, 0.78564453f),
            };
            curve.Keyframes[106] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.8346457f,
                Value = new Vector3(0.94677734f, 0.87890625f, 0.7861328f),
            };
            curve.Keyframes[107] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.8425197f,
                Value = new Vector3(0.9472656f, 0.87939453f, 0.7866211f),
            };
            curve.Keyframes[108] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.8503937f,
                Value = new Vector3(0.9472656f, 0.8798828f, 0.7871094f),
            };
            curve.Keyframes[109] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.8582677f,
                Value = new Vector3(0.9472656f, 0.8798828f, 0.78759766f),
            };
            curve.Keyframes[110] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.86614174f,
                Value = new Vector3(0.9477539f, 0.8803711f, 0.78808594f),
            };
            curve.Keyframes[111] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.87401575f,
                Value = new Vector3(0.9477539f, 0.8808594f, 0.7885742f),
            };
            // From key 112, at a height of about 0.882, every key holds the same value, so higher
            // suns all get one color.
            curve.Keyframes[112] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.88188976f,
                Value = new Vector3(0.9477539f, 0.8808594f, 0.7890625f),
            };
            curve.Keyframes[113] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.8897638f,
                Value = new Vector3(0.9477539f, 0.8808594f, 0.7890625f),
            };
            curve.Keyframes[114] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.8976378f,
                Value = new Vector3(0.9477539f, 0.8808594f, 0.7890625f),
            };
            curve.Keyframes[115] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.9055118f,
                Value = new Vector3(0.9477539f, 0.8808594f, 0.7890625f),
            };
            curve.Keyframes[116] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.9133858f,
                Value = new Vector3(0.9477539f, 0.8808594f, 0.7890625f),
            };
            curve.Keyframes[117] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.9212598f,
                Value = new Vector3(0.9477539f, 0.8808594f, 0.7890625f),
            };
            curve.Keyframes[118] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.92913383f,
                Value = new Vector3(0.9477539f, 0.8808594f, 0.7890625f),
            };
            curve.Keyframes[119] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.93700784f,
                Value = new Vector3(0.9477539f, 0.8808594f, 0.7890625f),
            };
            curve.Keyframes[120] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.9448819f,
                Value = new Vector3(0.9477539f, 0.8808594f, 0.7890625f),
            };
            curve.Keyframes[121] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.9527559f,
                Value = new Vector3(0.9477539f, 0.8808594f, 0.7890625f),
            };
            curve.Keyframes[122] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.96062994f,
                Value = new Vector3(0.9477539f, 0.8808594f, 0.7890625f),
            };
            curve.Keyframes[123] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.96850395f,
                Value = new Vector3(0.9477539f, 0.8808594f, 0.7890625f),
            };
            curve.Keyframes[124] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.97637796f,
                Value = new Vector3(0.9477539f, 0.8808594f, 0.7890625f),
            };
            curve.Keyframes[125] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.984252f,
                Value = new Vector3(0.9477539f, 0.8808594f, 0.7890625f),
            };
            curve.Keyframes[126] = new AnimationKeyframe<Vector3>()
            {
                Time = 0.992126f,
                Value = new Vector3(0.9477539f, 0.8808594f, 0.7890625f),
            };
            // The last key, at time 1, is what a sun straight overhead samples. It repeats the
            // plateau value.
            curve.Keyframes[127] = new AnimationKeyframe<Vector3>()
            {
                Time = 1f,
                Value = new Vector3(0.9477539f, 0.8808594f, 0.7890625f),
            };

            // The caller is the Lazy field, which keeps this single instance for every controller.
            return curve;
        }

        #endregion
    }
}
