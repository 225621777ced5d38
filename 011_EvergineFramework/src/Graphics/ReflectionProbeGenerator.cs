/*
 * Camera that renders its surroundings into a six-face cube texture, then turns that cube into
 * image-based-lighting textures with two compute passes. OnAttached loads the compute effects and
 * calls RefreshResources, which builds the cube color and depth targets, a mipmapped radiance cube
 * with one view per level, and a 32×32 irradiance cube, and hands them to the computes and the
 * ReflectionProbe. Each face is a view with a fixed orientation from the static constructor, the
 * probe's position and a square 90° projection. After the scene is drawn, the post-render handler
 * generates mipmaps and runs both computes; the next present then raises OnReflectionProbeUpdated.
 * The renderNextFrame flag gates rendering: EveryFrame keeps it set, and other strategies need
 * RenderNextFrame or UpdateReflectionProbeAsync to set it for one capture.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Computes;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Describes an entity that captures the environment lighting around. 
    /// </summary>
    public class ReflectionProbeGenerator : Camera3D
    {
        /// <summary>
        /// One view per cube face; also the slice count of the frame buffer attachments and the Z
        /// dispatch count of both computes.
        /// </summary>
        private const int ViewCount = 6;
        /// <summary>
        /// Face orientations shared by all instances, filled once by the static constructor in the
        /// order +X, -X, +Y, -Y, +Z, -Z.
        /// </summary>
        private static Quaternion[] viewOrientations;
        /// <summary>
        /// Per-face view data: OnLoaded sets the orientations, and RefreshViewProperties sets the
        /// projection and position.
        /// </summary>
        private ViewProperties[] viewProperties;

        [BindService(true)]
        private AssetsService assetsService;

        [BindService(true)]
        private GraphicsContext graphicsContext;

        /// <summary>
        /// Cube render target the camera draws into; mipmap generation and both computes read from
        /// it.
        /// </summary>
        protected Texture reflectionTexture;
        private Texture depthTexture;
        private Texture radianceTexture;
        private Texture irradianceTexture;
        /// <summary>
        /// One view per radiance level, bound to the radiance compute's numbered outputs.
        /// </summary>
        private TextureView[] mipViews;

        /// <summary>
        /// Compute wrappers created in OnAttached; every RefreshResources call gives them new
        /// textures and parameters.
        /// </summary>
        private RadianceCompute radianceCompute;
        private IrradianceCompute irradianceCompute;
        private SamplerState samplerState;

        /// <summary>
        /// Cast to uint and used as the face width of the reflection and radiance cubes.
        /// </summary>
        private PowerOfTwoSize probeSize = PowerOfTwoSize.Size_128;
        /// <summary>
        /// Object handed to subscribers; RefreshResources stores the radiance and irradiance
        /// textures in it.
        /// </summary>
        private ReflectionProbe reflectionProbe;
        /// <summary>
        /// Face width of the irradiance cube, so its dispatch uses 32/16 = 2 thread groups per
        /// axis.
        /// </summary>
        private const int DefaultIrradianceSize = 32;

        /// <summary>
        /// Gates CameraShouldRender. EveryFrame keeps it true; other strategies need it set by a
        /// request, and it is reset after the presented frame.
        /// </summary>
        private bool renderNextFrame;
        /// <summary>
        /// Set once the compute passes have been recorded, so the present handler knows an update
        /// finished.
        /// </summary>
        private bool pendingFrame;
        /// <summary>
        /// Defaults to EveryFrame, so a new probe renders continuously until it is switched.
        /// </summary>
        private ReflectionProbeUpdateStrategy updateStrategy = ReflectionProbeUpdateStrategy.EveryFrame;

        /// <summary>
        /// Occurs when [on reflection probe updated].
        /// </summary>
        public event EventHandler<ReflectionProbe> OnReflectionProbeUpdated;

        /// <summary>
        /// Gets the reflection probe.
        /// </summary>
        /// <value>
        /// The reflection probe.
        /// </value>
        public ReflectionProbe ReflectionProbe => this.reflectionProbe;

        /// <summary>
        /// Determine if the camera is active for rendering.
        /// </summary>
        public override bool CameraShouldRender => renderNextFrame && base.CameraShouldRender;

        /// <summary>
        /// Gets or sets the update strategy.
        /// </summary>
        /// <value>
        /// The update strategy.
        /// </value>
        public ReflectionProbeUpdateStrategy UpdateStrategy
        {
            get => updateStrategy;
            set
            {
                // Switching to any other strategy also clears a pending on-demand request.
                updateStrategy = value;

                // Always change to true when EveryFrame
                renderNextFrame = value == ReflectionProbeUpdateStrategy.EveryFrame;
            }
        }

        /// <summary>
        /// If this field is set to true, HDR textures are generated in the scene.
        /// </summary>
        public override bool HDREnabled
        {
            get => base.HDREnabled;
            set
            {
                // Only a real change rebuilds resources, because the cube's pixel format depends
                // on HDR; before attach the value is just stored for OnAttached to use.
                if (this.HDREnabled != value)
                {
                    base.HDREnabled = value;
                    if (this.IsAttached)
                    {
                        this.RefreshResources();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of the probe.
        /// </summary>
        /// <value>
        /// The size of the probe.
        /// </value>
        public PowerOfTwoSize ProbeSize
        {
            get => probeSize;
            set
            {
                // A new size rebuilds every texture, view and the frame buffer when attached;
                // otherwise OnAttached builds them at this size.
                if (probeSize != value)
                {
                    probeSize = value;
                    if (this.IsAttached)
                    {
                        this.RefreshResources();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the texture where scene is rendered.
        /// </summary>
        public Texture ReflectionTexture => this.reflectionTexture;

        /// <summary>
        /// Gets or sets the projection near plane.
        /// </summary>
        public override float NearPlane
        {
            get => base.NearPlane;
            set
            {
                base.NearPlane = value;
                if (this.IsAttached)
                {
                    // RefreshViewProperties rebuilds the six per-face projections from the new
                    // plane values.
                    this.RefreshProjection();
                    this.RefreshViewProperties();
                }
            }
        }

        /// <summary>
        /// Gets or sets the projection far plane.
        /// </summary>
        public override float FarPlane
        {
            get => base.FarPlane;
            set
            {
                base.FarPlane = value;
                if (this.IsAttached)
                {
                    this.RefreshProjection();
                    this.RefreshViewProperties();
                }
            }
        }

        /// <summary>
        /// Initializes static members of the <see cref="ReflectionProbeGenerator"/> class.
        /// </summary>
        static ReflectionProbeGenerator()
        {
            // Each face looks from the origin along one axis. The Y faces use a Z up vector,
            // because an up vector parallel to the view direction gives no valid look-at.
            var directions = new[]
            {
                    Vector3.UnitX, -Vector3.UnitX,
                    Vector3.UnitY, -Vector3.UnitY,
                    Vector3.UnitZ, -Vector3.UnitZ,
            };

            var upVectors = new[]
            {
                    Vector3.UnitY, Vector3.UnitY,
                    -Vector3.UnitZ, Vector3.UnitZ,
                    Vector3.UnitY, Vector3.UnitY,
            };

            viewOrientations = new Quaternion[ViewCount];
            for (int index = 0; index < ViewCount; index++)
            {
                // Only the rotation of the look-at matrix is kept; the position comes from the
                // probe each time the views refresh.
                var viewMatrix = Matrix4x4.CreateLookAt(Vector3.Zero, directions[index], upVectors[index]);
                viewOrientations[index] = viewMatrix.Orientation;
            }
        }

        /// <inheritdoc/>
        protected override void OnLoaded()
        {
            base.OnLoaded();

            // Only the orientation is fixed here; the projection and position come from
            // RefreshViewProperties after attach and on every move.
            this.viewProperties = new ViewProperties[ViewCount];
            for (int index = 0; index < ViewCount; index++)
            {
                this.viewProperties[index].Pose.Orientation = viewOrientations[index];
            }

            this.CullingSystem = new DummyCullingSystem();
            // Only depth and stencil are cleared between captures; color is not in the flags.
            this.ClearFlags = ClearFlags.Depth | ClearFlags.Stencil;
            this.TagFilter = "Skybox";

            // Set through the override, so resources are rebuilt only if already attached;
            // otherwise OnAttached builds them with the HDR format.
            this.HDREnabled = true;
        }

        /// <inheritdoc/>
        protected override bool OnAttached()
        {
            if (!base.OnAttached())
            {
                return false;
            }

            // Created before RefreshResources, which stores the radiance and irradiance textures
            // into it.
            this.reflectionProbe = new ReflectionProbe();

            // Linear-wrap sampler given to both computes for reading the reflection cube.
            this.samplerState = this.assetsService.Load<SamplerState>(DefaultResourcesIDs.LinearWrapSamplerID, false);

            // Load Effect for Compute – Radiance generation
            var radianceEffect = this.assetsService.Load<Effect>(DefaultResourcesIDs.ComputeIBLRadianceID, false);
            // Without either compute effect, attach fails and no render targets are created.
            if (radianceEffect == null)
            {
                return false;
            }

            // Load Effect for Compute – Irradiance generation
            var irradianceEffect = this.assetsService.Load<Effect>(DefaultResourcesIDs.ComputeIBLIrradianceID, false);
            if (irradianceEffect == null)
            {
                return false;
            }

            // The computes must exist before RefreshResources, which sets their textures and
            // parameters.
            this.radianceCompute = new RadianceCompute(radianceEffect);
            this.irradianceCompute = new IrradianceCompute(irradianceEffect);

            this.RefreshResources();
            // Gives the six views their projection and the probe's current position.
            this.RefreshViewProperties();

            // Rendering starts at once only for EveryFrame; on-demand probes wait for a request.
            this.renderNextFrame = this.updateStrategy == ReflectionProbeUpdateStrategy.EveryFrame;

            return true;
        }

        /// <summary>
        /// Called when [activated].
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();
            // With no DrawContext, no compute work is recorded, pendingFrame never gets set and
            // OnReflectionProbeUpdated is never raised.
            if (this.DrawContext != null)
            {
                this.DrawContext.OnPostRender += this.DrawContext_OnPostRender;
            }

            this.graphicsPresenter.OnPresented += this.GraphicsPresenter_OnPresented;
        }

        /// <summary>
        /// Runs after the scene has been drawn into the cube. Mipmaps are generated before the
        /// computes read the reflection texture, then the irradiance and radiance computes run,
        /// each with 16×16-texel thread groups per face and one Z group per face.
        /// </summary>
        private void DrawContext_OnPostRender(DrawContext drawContext, CommandBuffer commandBuffer)
        {
            commandBuffer.BeginDebugMarker("ComputeIBL");

            // Generate Mipmaps
            commandBuffer.GenerateMipmaps(this.ReflectionTexture);

            // For a 128 probe, irradiance uses 32/16 = 2 groups per axis and radiance uses 128/16
            // = 8, each times 6 in Z.
            uint threadGroupsXY = this.irradianceTexture.Description.Width / 16;
            this.irradianceCompute.Run(commandBuffer, threadGroupsXY, threadGroupsXY, ViewCount, "Default");

            threadGroupsXY = radianceTexture.Description.Width / 16;
            this.radianceCompute.Run(commandBuffer, threadGroupsXY, threadGroupsXY, ViewCount, "Default");

            commandBuffer.EndDebugMarker();

            // Consumed by the present handler, which turns it into the update notification.
            this.pendingFrame = true;
        }

        /// <summary>
        /// Waits until the frame holding the compute work has been presented. It fires the event
        /// only if a capture was requested, then resets renderNextFrame unless the strategy is
        /// EveryFrame.
        /// </summary>
        private void GraphicsPresenter_OnPresented(object sender, EventArgs e)
        {
            if (this.pendingFrame)
            {
                if (renderNextFrame)
                {
                    this.FireOnReflectionProbeUpdated();
                }

                renderNextFrame = this.updateStrategy == ReflectionProbeUpdateStrategy.EveryFrame;
                this.pendingFrame = false;
            }
        }

        /// <summary>
        /// Called when [deactivated].
        /// </summary>
        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            this.graphicsPresenter.OnPresented -= this.GraphicsPresenter_OnPresented;
            if (this.DrawContext != null)
            {
                this.DrawContext.OnPostRender -= this.DrawContext_OnPostRender;
            }
        }

        /// <inheritdoc/>
        protected override void OnDetached()
        {
            // Releases the compute effects loaded in OnAttached, then disposes the computes and
            // all render targets.
            this.assetsService.Unload(DefaultResourcesIDs.ComputeIBLRadianceID);
            this.assetsService.Unload(DefaultResourcesIDs.ComputeIBLIrradianceID);

            this.irradianceCompute?.Dispose();
            this.radianceCompute?.Dispose();

            this.DisposeBuffers();
            base.OnDetached();
        }

        /// <summary>
        /// Updates the scene to GPU texture, only if the update strategy is OnDemand
        /// </summary>
        public void RenderNextFrame()
        {
            // Matters only for strategies other than EveryFrame, where it requests a single
            // capture.
            renderNextFrame = true;
        }

        /// <summary>
        /// Updates the reflection probe asynchronously.
        /// </summary>
        /// <returns>The updated reflection probe Texture.</returns>
        public Task<ReflectionProbe> UpdateReflectionProbeAsync()
        {
            return this.UpdateReflectionProbeAsync(CancellationToken.None);
        }

        /// <summary>
        /// Updates the reflection probe asynchronously.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>The updated reflection probe Cubemap.</returns>
        public Task<ReflectionProbe> UpdateReflectionProbeAsync(CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<ReflectionProbe>(cancellationToken);

            EventHandler<ReflectionProbe> callback = null;
            // The handler unsubscribes itself, so the task completes with the first update after
            // this call and only that one.
            callback = (sender, reflectionProbe) =>
            {
                this.OnReflectionProbeUpdated -= callback;
                tcs.SetResult(reflectionProbe);
            };

            this.OnReflectionProbeUpdated += callback;
            // Requests a capture for any strategy; the task completes when
            // GraphicsPresenter_OnPresented raises the event.
            renderNextFrame = true;

            return tcs.Task;
        }

        /// <summary>
        /// Fires the on reflection probe updated.
        /// </summary>
        protected void FireOnReflectionProbeUpdated()
        {
            // The same probe object is passed every time; its textures change only when resources
            // are rebuilt.
            this.OnReflectionProbeUpdated?.Invoke(this, this.reflectionProbe);
        }

        /// <summary>
        /// Disposes every GPU resource RefreshResources creates, including the camera's frame
        /// buffer. The null checks let it run before the first build, and the fields keep their old
        /// references until the next build.
        /// </summary>
        private void DisposeBuffers()
        {
            this.reflectionTexture?.Dispose();
            this.depthTexture?.Dispose();
            this.frameBuffer?.Dispose();

            this.radianceTexture?.Dispose();
            this.irradianceTexture?.Dispose();

            // When mipViews is null, i < null is false, so the loop is skipped.
            for (int i = 0; i < this.mipViews?.Length; i++)
            {
                this.mipViews[i]?.Dispose();
            }
        }

        /// <summary>
        /// Order matters: RefreshFramebuffer creates reflectionTexture, and the radiance and
        /// irradiance steps copy its description.
        /// </summary>
        private void RefreshResources()
        {
            this.DisposeBuffers();

            this.RefreshFramebuffer();

            this.RefreshRadianceResources();

            this.RefreshIrradianceResources();
        }

        /// <summary>
        /// Creates the cube reflection texture (with mips, HDR when enabled), its cube depth texture
        /// and the frame buffer with the six faces as slices that the camera renders into.
        /// </summary>
        private void RefreshFramebuffer()
        {
            uint size = (uint)this.probeSize;
            // One level per halving down to 1×1; for example, a 128 face gives log2(128) + 1 = 8
            // levels.
            uint mipLevels = (uint)Math.Log((double)size, 2) + 1;

            var colorDescription = new TextureDescription()
            {
                Type = TextureType.TextureCube,
                Format = this.HDREnabled ? PixelFormat.R16G16B16A16_Float : PixelFormat.R8G8B8A8_UNorm,
                Width = size,
                Height = size,
                Depth = 1,
                ArraySize = 1,
                MipLevels = mipLevels,
                Flags = TextureFlags.ShaderResource | TextureFlags.RenderTarget | TextureFlags.GenerateMipmaps,
                Usage = ResourceUsage.Default,
                SampleCount = TextureSampleCount.None,
            };
            this.reflectionTexture = this.graphicsContext.Factory.CreateTexture(ref colorDescription, "ReflectionProbe");

            // The depth cube keeps the color cube's size and six faces, but has one level and
            // depth-stencil use only.
            var depthDescription = colorDescription;
            depthDescription.Format = PixelFormat.D24_UNorm_S8_UInt;
            depthDescription.MipLevels = 1;
            depthDescription.Flags = TextureFlags.DepthStencil;
            this.depthTexture = this.graphicsContext.Factory.CreateTexture(ref depthDescription, "ReflectionProbeDepth");

            // Both attachments start at slice 0 and span all six slices, matching the six views
            // set by RefreshViewProperties.
            this.FrameBuffer = this.graphicsContext.Factory.CreateFrameBuffer(
                new FrameBufferAttachment(this.depthTexture, 0, ViewCount),
                new[] { new FrameBufferAttachment(this.reflectionTexture, 0, ViewCount) });
        }

        /// <summary>
        /// Builds the prefiltered radiance cube with the reflection cube's size and format but
        /// RadianceCompute.MipLevelsToGenerate levels, plus one view per level.
        /// </summary>
        private void RefreshRadianceResources()
        {
            uint mipLevels = (uint)RadianceCompute.MipLevelsToGenerate;

            // Copying the reflection description keeps the cube type, width and format, so the
            // radiance faces match the reflection faces.
            TextureDescription radianceDescription = this.ReflectionTexture.Description;
            radianceDescription.MipLevels = mipLevels;
            radianceDescription.Flags = TextureFlags.ShaderResource | TextureFlags.UnorderedAccess;
            this.radianceTexture = this.graphicsContext.Factory.CreateTexture(ref radianceDescription);
            this.reflectionProbe.IBLRadianceTexture = this.radianceTexture;

            this.mipViews = new TextureView[mipLevels];
            for (uint i = 0; i < mipLevels; i++)
            {
                this.mipViews[i] = this.graphicsContext.Factory.CreateTextureView(this.radianceTexture, PixelFormat.Unknown, i);
            }

            this.radianceCompute.SourceTexture = this.ReflectionTexture;
            this.radianceCompute.Sampler = this.samplerState;
            // The compute is configured for a single pass over all levels, starting at level 0.
            this.radianceCompute.Parmams_CubemapSize = this.radianceTexture.Description.Width;
            this.radianceCompute.Parmams_FirstMip = 0;
            this.radianceCompute.Parmams_NumMipLevelsToGenerate = mipLevels;
            this.radianceCompute.Parmams_TotalNumMipLevels = mipLevels;
            this.radianceCompute.OutputMip1View = this.mipViews[0];

            // Each numbered output slot, up to eight, is bound only when the level count reaches
            // it.
            if (mipLevels > 1)
            {
                this.radianceCompute.OutputMip2View = this.mipViews[1];
            }

            if (mipLevels > 2)
            {
                this.radianceCompute.OutputMip3View = this.mipViews[2];
            }

            if (mipLevels > 3)
            {
                this.radianceCompute.OutputMip4View = this.mipViews[3];
            }

            if (mipLevels > 4)
            {
                this.radianceCompute.OutputMip5View = this.mipViews[4];
            }

            if (mipLevels > 5)
            {
                this.radianceCompute.OutputMip6View = this.mipViews[5];
            }

            if (mipLevels > 6)
            {
                this.radianceCompute.OutputMip7View = this.mipViews[6];
            }

            if (mipLevels > 7)
            {
                this.radianceCompute.OutputMip8View = this.mipViews[7];
            }
        }

        private void RefreshIrradianceResources()
        {
            // Copies the cube type and format from the reflection cube, but fixes the size at
            // 32×32 with one level written by the compute.
            TextureDescription irradianceDescription = this.ReflectionTexture.Description;
            irradianceDescription.Width = DefaultIrradianceSize;
            irradianceDescription.Height = DefaultIrradianceSize;
            irradianceDescription.MipLevels = 1;
            irradianceDescription.Flags = TextureFlags.ShaderResource | TextureFlags.UnorderedAccess;
            this.irradianceTexture = this.graphicsContext.Factory.CreateTexture(ref irradianceDescription);
            // Published on the probe so consumers can read the diffuse lighting cube.
            this.reflectionProbe.IBLIrradianceTexture = this.irradianceTexture;

            this.irradianceCompute.SourceTexture = this.ReflectionTexture;
            this.irradianceCompute.Parameters_IrradianceMapSize = this.irradianceTexture.Description.Width;
            this.irradianceCompute.OutputIrradiance = this.irradianceTexture;
            this.irradianceCompute.Sampler = this.samplerState;
        }

        /// <inheritdoc/>
        protected override void OnPositionChanged()
        {
            // Keeps the six views at the probe's current position whenever it moves.
            this.RefreshViewProperties();
            base.OnPositionChanged();
        }

        private void RefreshViewProperties()
        {
            var position = this.Position;

            // A 90° field of view with aspect 1 makes the six faces tile the full surroundings.
            var projection = Matrix4x4.CreatePerspectiveFieldOfView(MathHelper.PiOver2, 1.0f, nearPlane, farPlane, true, true, false);
            for (int index = 0; index < ViewCount; index++)
            {
                // Elements are taken by reference so the values stored in the array are updated,
                // not copies.
                ref ViewProperties viewProperty = ref viewProperties[index];
                viewProperty.Projection = projection;
                viewProperty.Pose.Position = position;
            }

            // Hands all six views to the camera, one per cube face.
            this.SetStereoProperties(viewProperties);
        }
    }
}
