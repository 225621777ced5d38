using System;
using System.Collections.Generic;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Graphics.Effects.Analyzer;
using Evergine.Framework.Managers;
using Evergine.Framework.Services;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// CameraDrawContext class.
    /// A camera drawContext has all the elements that we need to render a scene using the TopDown approach.
    ///  - Model Commands: the list of models to process and prepare using the different rendering style
    /// </summary>
    public class CameraDrawContext : DrawContext
    {
        /// <summary>
        /// The same ClearValue instance is refilled on every read of ClearValue, so callers holding
        /// an earlier result see later changes.
        /// </summary>
        private ClearValue clearValue = ClearValue.Default;
        private int lastCameraFramebufferUpdateCounter;
        private bool lastSuperResolutionEnabled;
        private bool temporalAntiAliasingEnabled = false;
        protected Settings settings;

        /// <summary>
        /// Get the camera associated
        /// </summary>
        public readonly Camera Camera;

        /// <summary>
        /// The camera render path associated to the camera
        /// </summary>
        public CameraRenderPath CameraRenderPath => this.Camera.RenderPath;

        /// <summary>
        /// Gets the BoundingFrustum
        /// </summary>
        public override BoundingFrustum BoundingFrustum => this.Camera.BoundingFrustum;

        /// <summary>
        /// Gets the culling system to be used to process this draw context
        /// </summary>
        public override CullingSystem CullingSystem
        {
            // A culling system set on the camera takes precedence over the one inherited from the
            // draw context.
            get
            {
                if (this.Camera.CullingSystem != null)
                {
                    return this.Camera.CullingSystem;
                }

                return base.CullingSystem;
            }
        }

        #region IBufferClear Members

        /// <summary>
        /// Gets a value indicating whether this buffer must be cleared before rendering
        /// </summary>
        public override ClearFlags ClearFlags => this.Camera.ClearFlags;

        /// <summary>
        /// Gets the clear value to be used in buffers
        /// </summary>
        public override ClearValue ClearValue
        {
            get
            {
                // Flags, depth, stencil and colour are re-read from the camera on each access so
                // camera changes apply without extra bookkeeping.
                this.clearValue.Flags = this.Camera.ClearFlags;

                this.clearValue.Depth = this.Camera.GetEffectiveClearDepth();
                this.clearValue.Stencil = this.Camera.ClearStencil;

                // When the target needs gamma encoding in the pixel shader, the linear background
                // colour is converted to gamma first so the cleared colour matches shaded pixels.
                this.clearValue.ColorValues[0] = NeedsEncodeGammaInPixelShader ? this.Camera.LinearBackgroundColor.ToGamma().AsVector4 : this.Camera.LinearBackgroundColor.AsVector4;

                return this.clearValue;
            }
        }

        /// <summary>
        /// Gets the background color of the Camera, all the viewports inside this Camera will clear the color using this value
        /// </summary>
        public Color BackgroundColor => this.Camera.BackgroundColor;

        /// <summary>
        /// It contains the necessary info for TAA
        /// </summary>
        public Texture TemporalHistory { get; protected set; }
        #endregion

        /// <summary>
        /// Gets the screen viewport
        /// </summary>
        public Viewport ScreenViewport => this.Camera.ScreenViewport;

        #region ICameraMatrices
        /// <summary>
        /// Gets the view matrix
        /// </summary>
        public override Matrix4x4 View => this.Camera.View;

        /// <summary>
        /// Gets the view matrix inverse
        /// </summary>
        public override Matrix4x4 ViewInverse => this.Camera.ViewInverse;

        /// <summary>
        /// Gets the projection matrix
        /// </summary>
        public override Matrix4x4 Projection => this.Camera.Projection;

        /// <summary>
        /// Gets the projection inverse matrix
        /// </summary>
        public override Matrix4x4 ProjectionInverse => this.Camera.ProjectionInverse;

        /// <summary>
        /// Gets the view projection matrix
        /// </summary>
        public override Matrix4x4 ViewProjection => this.Camera.ViewProjection;

        /// <summary>
        /// Gets the view projection matrix inverse
        /// </summary>
        public override Matrix4x4 ViewProjectionInverse => this.Camera.ViewProjectionInverse;

        /// <summary>
        /// Gets the projection matrix used in rendering
        /// </summary>
        public override Matrix4x4 RenderProjection => this.Camera.RenderProjection;

        /// <summary>
        /// Gets the projection inverse matrix used in rendering
        /// </summary>
        public override Matrix4x4 RenderProjectionInverse => this.Camera.RenderProjectionInverse;

        /// <summary>
        /// Gets the view projection matrix used in rendering
        /// </summary>
        public override Matrix4x4 RenderViewProjection => this.Camera.RenderViewProjection;

        /// <summary>
        /// Gets the view projection matrix inverse used in rendering
        /// </summary>
        public override Matrix4x4 RenderViewProjectionInverse => this.Camera.RenderViewProjectionInverse;

        /// <summary>
        /// Gets the projection matrix
        /// </summary>
        public Matrix4x4 UnjitteredProjection => this.Camera.UnjitteredProjection;

        /// <summary>
        /// Gets the view projection matrix
        /// </summary>
        public Matrix4x4 UnjitteredViewProjection => this.Camera.UnjitteredViewProjection;

        /// <summary>
        /// Gets the view index
        /// </summary>
        public override int ViewIndex => 0;

        /// <summary>
        /// Gets the view count
        /// </summary>
        public override int ViewCount => 1;

        /// <summary>
        /// Gets the position
        /// </summary>
        public override Vector3 Position => this.Camera.Position;

        /// <summary>
        /// Gets the near plane
        /// </summary>
        public override float NearPlane => this.Camera.NearPlane;

        /// <summary>
        /// Gets the Fov
        /// </summary>
        public override float FieldOfView => this.Camera.FieldOfView;

        /// <summary>
        /// Gets the far plane
        /// </summary>
        public override float FarPlane => this.Camera.FarPlane;

        /// <summary>
        /// Gets the transform of the view
        /// </summary>
        public override Transform3D Transform => this.Camera.Transform;

        /// <summary>
        /// Gets the previous view projection matrix
        /// </summary>
        public Matrix4x4 PreviousViewProjection => this.Camera.PreviousViewProjection;

        /// <inheritdoc/>
        public override int MultiviewEyeCount => this.Camera.EyeCount;

        /// <inheritdoc/>
        public override int MultiviewInstancingCount
        {
            // Only the instancing strategy draws every eye in one pass; any other strategy renders
            // a single instance per draw.
            get
            {
                if (this.MultiviewStrategy != MultiviewStrategy.Instancing)
                {
                    return 1;
                }

                return this.Camera.EyeCount;
            }
        }

        /// <inheritdoc/>
        public override Matrix4x4[] MultiviewProjection => (this.Camera as Camera3D).MultiviewProjection;

        /// <inheritdoc/>
        public override Matrix4x4[] MultiviewView => (this.Camera as Camera3D).MultiviewView;

        /// <inheritdoc/>
        public override Matrix4x4[] MultiviewViewProjection => (this.Camera as Camera3D).MultiviewViewProjection;

        /// <inheritdoc/>
        public override Matrix4x4[] MultiviewProjectionInverse => (this.Camera as Camera3D).MultiviewProjectionInverse;

        /// <inheritdoc/>
        public override Vector4[] MultiviewPosition => this.Camera.MultiviewPosition;

        #endregion

        /// <summary>
        /// Gets the jitter applied to the projection matrix
        /// </summary>
        public Vector2 Jitter => this.Camera.Jitter;

        /// <summary>
        /// Gets the jitter applied to the projection matrix in the last frame
        /// </summary>
        public Vector2 PreviousJitter => this.Camera.PreviousJitter;

        /// <summary>
        /// Gets the focal distance of the camera
        /// </summary>
        public float FocalDistance => this.Camera.FocalDistance;

        /// <summary>
        /// Gets the focal length of the camera
        /// </summary>
        public float FocalLength => this.Camera.FocalLength;

        /// <summary>
        /// Gets the aperture of the camera
        /// </summary>
        public float Aperture => this.Camera.Aperture;

        /// <summary>
        /// Gets the exposure of the camera
        /// </summary>
        public float Exposure => this.Camera.Exposure;

        /// <summary>
        /// Gets or sets a value indicating whether the camera's passes has applied at least one effect on the last frame
        /// </summary>
        public bool AnyPostProcessingInLastFrame { get; set; } = false;
        
        /// <summary>
        /// Enables this camera to apply TAA
        /// </summary>
        public bool TemporalAntiAliasingEnabled
        {
            get { return temporalAntiAliasingEnabled; }
            // Jittering is tied to TAA, so turning TAA off also stops the projection jitter, and
            // the history texture is created or released to match.
            set
            {
                if (this.temporalAntiAliasingEnabled != value)
                {
                    this.temporalAntiAliasingEnabled = value;
                    this.Camera.JitteringEnabled = value;
                    if (value)
                    {
                        this.GenerateTemporalHistoryTexture();
                    }
                    else
                    {
                        this.DisposeTemporalHistoryTexture();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the automatic exposure utility class
        /// </summary>
        protected AutoExposure AutoExposure;

        /// <summary>
        /// Gets the automatic adjust depth bounds utility class (creates Min and Max depth values based on the depth texture)
        /// </summary>
        protected ComputeDepthBounds ComputeDepthBounds;

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraDrawContext"/> class
        /// </summary>
        /// <param name="renderPipeline">Render Pipeline instance</param>
        /// <param name="cameraRenderPath">Render path associated to this camera</param>
        /// <param name="camera">Camera</param>
        public CameraDrawContext(RenderPipeline renderPipeline, CameraRenderPath cameraRenderPath, Camera camera) : base(renderPipeline, cameraRenderPath)
        {
            this.settings = Application.Current.Container.Resolve<Settings>();
            this.Camera = camera;
            this.DrawContextResources = new DrawContextResources(this);
            cameraRenderPath.RegisterDrawContext(this);
        }

        /// <inheritdoc/>
        protected override void BeforeCollect()
        {
            base.BeforeCollect();

            this.CullLights();
        }

        /// <inheritdoc />
        public override bool BeforeRender()
        {
            // Rendering is skipped when the camera opts out, or when this context already rendered
            // during the current clock frame.
            if (!this.Camera.CameraShouldRender)
            {
                return false;
            }

            if (this.RenderPipeline.Clock.FrameCount == this.FrameCount)
            {
                return false;
            }

            // PreRender runs before the framebuffer check so camera state is current when the
            // framebuffer is refreshed.
            this.Camera.PreRender();

            // A missing or zero-width target framebuffer aborts the frame before any collection
            // work.
            if (!this.ProcessFrameBuffer())
            {
                return false;
            }

            this.BeforeCollect();

            return true;
        }

        /// <inheritdoc />
        public override void Render(CommandBuffer commandBuffer)
        {
            // Order matters: collect and batch first, then render the path, and only afterwards
            // read the finished intermediate colour and depth for exposure and depth bounds.
            this.Collect();

            this.PrepareBatches(commandBuffer);

            this.RenderPath.Render(this, commandBuffer);

            this.ProcessAutoExposure(commandBuffer);

            this.ProcessAutoDepthBounds(commandBuffer);

            this.Camera.PostRender();
        }

        /// <summary>
        /// Process automatic exposure adjustments (if enabled)
        /// </summary>
        /// <param name="commandBuffer">CommandBuffer to use</param>
        protected void ProcessAutoExposure(CommandBuffer commandBuffer)
        {
            // Auto exposure needs compute shaders; without them it is silently skipped. The helper
            // is created lazily on first use.
            if (this.RenderPath.GraphicsContext.Capabilities.IsComputeShaderSupported)
            {
                if (this.Camera.AutoExposureEnabled)
                {
                    if (this.AutoExposure == null)
                    {
                        this.AutoExposure = new AutoExposure();
                    }

                    FrameBuffer intermediateBuffer = this.IntermediateFrameBuffer;
                    // Exposure is measured on the intermediate colour target, with elapsed seconds
                    // passed for time-based adaptation.
                    this.AutoExposure.ProcessFrame(commandBuffer, intermediateBuffer.ColorTargets[0].Texture, this.Camera, (float)this.ElapsedTime.TotalSeconds);
                }
            }
        }

        /// <summary>
        /// Process automatic depth bounds adjustments (if enabled)
        /// </summary>
        /// <param name="commandBuffer">CommandBuffer to use</param>
        protected void ProcessAutoDepthBounds(CommandBuffer commandBuffer)
        {
            if (this.RenderPath.GraphicsContext.Capabilities.IsComputeShaderSupported &&
                this.Camera.AutoDepthBounds)
            {
                // Depth bounds run only when an intermediate framebuffer with a depth target
                // exists.
                if (this.IntermediateFrameBuffer != null)
                {
                    if (this.IntermediateFrameBuffer.DepthStencilTarget.HasValue)
                    {
                        if (this.ComputeDepthBounds == null)
                        {
                            this.ComputeDepthBounds = new ComputeDepthBounds();
                        }

                        this.ComputeDepthBounds.ProcessFrame(commandBuffer, this.IntermediateFrameBuffer.DepthStencilTarget.Value.Texture, this.Camera);
                    }
                }
            }
        }

        /// <summary>
        /// Update screen viewport and render target information
        /// </summary>
        /// <returns>Returns true if the framebuffer has changed</returns>
        protected bool ProcessFrameBuffer()
        {
            // The framebuffer is rebuilt only when the camera's update counter or the
            // super-resolution setting differs from the values stored at the last rebuild.
            this.Camera.RefreshFrameBuffer();

            if (this.lastCameraFramebufferUpdateCounter != this.Camera.FrameBufferUpdateCounter || this.lastSuperResolutionEnabled != this.SuperResolutionEnabled)
            {
                // Launch an event to indicate that some parameters of the DrawContext have changed (e.g. backbuffer has changed)
                bool changed = this.FrameBuffer == null || this.Camera.TargetFrameBuffer == null || 
                               this.FrameBuffer.OutputDescription.CachedHashCode !=
                               this.Camera.TargetFrameBuffer.OutputDescription.CachedHashCode;

                this.FrameBuffer = this.Camera.TargetFrameBuffer;
                if (this.FrameBuffer == null || this.FrameBuffer.Width == 0)
                {
                    return false;
                }

                // On backends that need a flipped projection, viewport and scissor Y are mirrored
                // to the framebuffer height.
                bool needsFlipProjection = this.RenderManager.GraphicsContext.Capabilities.FlipProjectionRequired;

                this.FramebufferViewports[0] = this.Camera.ScreenViewport;
                this.FramebufferScissors[0] = new Rectangle(0, 0, (int)this.FrameBuffer.Width, (int)this.FrameBuffer.Height);

                if (needsFlipProjection)
                {
                    this.FixViewportAndScissors(this.FramebufferViewports, this.FramebufferScissors, 1);
                }

                // Multiview needs both more than one slice in the target and a backend strategy
                // other than None.
                this.IsMultiview = this.FrameBuffer.ColorTargets[0].SliceCount > 1 && this.RenderManager.GraphicsContext.Capabilities.MultiviewStrategy != MultiviewStrategy.None;
                if (this.FrameBuffer.IntermediateBufferAssociated)
                {
                    this.CreateIntermediateBuffer();

                    if (this.SuperResolutionEnabled)
                    {
                        this.CreateLowResolutionIntermediateBuffer();

                        // The depth-bounds helper must follow whichever intermediate depth texture
                        // is rebuilt, low or high resolution.
                        this.ComputeDepthBounds?.RefreshDepthView(this.LowResolutionIntermediateFrameBuffer.DepthStencilTarget.Value.Texture);
                    }
                    else
                    {
                        this.ComputeDepthBounds?.RefreshDepthView(this.HighResolutionIntermediateFrameBuffer.DepthStencilTarget.Value.Texture);
                    }

                    FrameBuffer intermediateBuffer = this.IntermediateFrameBuffer;

                    this.IntermediateViewports[0] = new Viewport(0, 0, intermediateBuffer.Width, intermediateBuffer.Height);
                    this.IntermediateScissors[0] = new Rectangle(0, 0, (int)intermediateBuffer.Width, (int)intermediateBuffer.Height);

                    // As RGBA8_UNORM is skipped with the multilayer post process deferred shader and requires the gamma encoding in color, we avoid it with gamma space formats
                    this.NeedsEncodeGammaInPixelShader = false;
                }
                else
                {
                    // Gets if the color gamma encoding is needed at the end of deferred pixel shader (or it's automatically computed by the GPU)
                    this.NeedsEncodeGammaInPixelShader = !this.FrameBuffer.ColorTargets[0].PixelFormat.IsGammaColorSpaceFormat() && this.FrameBuffer.BelongsToSwapChain;
                }

                if (this.RefreshAdditionalDirectives() || changed)
                {
                    this.drawContextGeneration++;
                }

                // The history texture takes the size and format of the new intermediate buffer, so
                // it is recreated on every rebuild.
                if (this.TemporalAntiAliasingEnabled)
                {
                    this.GenerateTemporalHistoryTexture();
                }

                // Notify on frame buffer processed
                this.FireOnFrameBufferProcessed();
                // The counters are stored only after a successful rebuild; an early return above
                // means the next frame tries again.
                this.lastCameraFramebufferUpdateCounter = this.Camera.FrameBufferUpdateCounter;
                this.lastSuperResolutionEnabled = this.SuperResolutionEnabled;
            }

            // Covers TAA enabled before any rebuild happened, when no history texture exists yet.
            if (this.TemporalAntiAliasingEnabled && this.TemporalHistory == null)
            {
                this.GenerateTemporalHistoryTexture();
            }

            return true;
        }

        /// <summary>
        /// This method applies the necessary modifications over viewport and scissor instances.
        /// </summary>
        /// <param name="viewports">Viewports array</param>
        /// <param name="scissors">Scissors array</param>
        /// <param name="count">Array size</param>
        private void FixViewportAndScissors(Viewport[] viewports, Rectangle[] scissors, int count)
        {
            // Mirrors Y from a bottom-left origin, e.g. height 1080, Y 0, height 200 gives Y 880.
            uint height = this.FrameBuffer.Height;
            for (int i = 0; i < count; ++i)
            {
                ref Viewport viewport = ref viewports[i];
                viewport.Y = height - viewport.Y - viewport.Height;

                ref Rectangle scissor = ref scissors[i];
                scissor.Y = (int)(height - scissor.Y - scissor.Height);
            }
        }

        /// <inheritdoc/>
        public override bool FilterObjects(RenderObjectInfo renderObjectInfo)
        {
            // With a tag filter set, objects whose tag differs are filtered out; without one,
            // nothing is filtered.
            if (!string.IsNullOrEmpty(this.Camera.TagFilter))
            {
                return renderObjectInfo.Tag != this.Camera.TagFilter;
            }

            return false;
        }

        /// <summary>
        /// Gets an external texture from the draw context
        /// </summary>
        /// <param name="textureSemantic">Kind of texture semantic</param>
        /// <param name="textureIndex">index of texture semantic</param>
        /// <returns>Texture or null</returns>
        public override Texture GetTexture(TextureInfo.TextureSemantic textureSemantic, int textureIndex)
        {
            // Semantics the base resolves win; the ones below are fallbacks supplied by this
            // context.
            Texture texture = base.GetTexture(textureSemantic, textureIndex);

            if (texture == null)
            {
                if (textureSemantic == TextureInfo.TextureSemantic.IBLRadiance)
                {
                    return this.RenderManager?.Managers?.EnvironmentManager?.IBLReflectionProbe?.IBLRadianceTexture;
                }
                else if (textureSemantic == TextureInfo.TextureSemantic.IBLIrradiance)
                {
                    return this.RenderManager?.Managers?.EnvironmentManager?.IBLReflectionProbe?.IBLIrradianceTexture;
                }
                else if (textureSemantic == TextureInfo.TextureSemantic.TemporalHistory)
                {
                    return this.TemporalHistory;
                }
                else if (this.RenderManager.GraphicsContext.Capabilities.IsShadowMapSupported)
                {
                    if (textureSemantic == TextureInfo.TextureSemantic.DirectionalShadowMap)
                    {
                        // Shadow map semantics assume the pipeline is a DefaultRenderPipeline.
                        return (this.RenderManager.RenderPipeline as DefaultRenderPipeline).ShadowMapProvider.DirectionalShadowMapArray;
                    }
                    else if (textureSemantic == TextureInfo.TextureSemantic.SpotShadowMap)
                    {
                        return (this.RenderManager.RenderPipeline as DefaultRenderPipeline).ShadowMapProvider.SpotShadowMapArray;
                    }
                    else if (textureSemantic == TextureInfo.TextureSemantic.PunctualShadowMap)
                    {
                        return (this.RenderManager.RenderPipeline as DefaultRenderPipeline).ShadowMapProvider.PunctualShadowMapArray;
                    }
                }
            }

            return texture;
        }

        /// <summary>
        /// Generates the history of the color buffer created in the previous frame
        /// </summary>
        protected void GenerateTemporalHistoryTexture()
        {
            // Any earlier history texture is released before a new one is made, so only one exists
            // at a time.
            this.DisposeTemporalHistoryTexture();
            FrameBuffer intermediateBuffer = this.IntermediateFrameBuffer;
            var textureDesscription = new TextureDescription()
            {
                Type = TextureType.Texture2D,
                Format = intermediateBuffer.ColorTargets[0].Texture.Description.Format,
                Width = intermediateBuffer.Width,
                Height = intermediateBuffer.Height,
                Depth = 1,
                ArraySize = this.IsMultiview ? 2u : 1u,
                Flags = TextureFlags.RenderTarget | TextureFlags.ShaderResource,
                CpuAccess = ResourceCpuAccess.None,
                MipLevels = 1,
                Usage = ResourceUsage.Default,
                SampleCount = TextureSampleCount.None
            };

            this.TemporalHistory = this.RenderPath.GraphicsContext.Factory.CreateTexture(textureDesscription, "TemporalHistory");
        }

        /// <summary>
        /// Disposes the history of the color buffer created in the previous frame
        /// </summary>
        protected void DisposeTemporalHistoryTexture()
        {
            if (this.TemporalHistory != null)
            {
                this.TemporalHistory.Dispose();
                this.TemporalHistory = null;
            }
        }

        /// <inheritdoc />
        protected override void SetPerViewEngineParameters()
        {
            this.EffectAutoParamSource.EV100 = this.Camera.EV100;

            var environmentManager = this.RenderManager.Managers.EnvironmentManager;
            if (environmentManager != null)
            {
                // IBL luminance scales the environment intensity by camera exposure, e.g. 2 × 0.5
                // gives 1.
                this.EffectAutoParamSource.IBLLuminance = environmentManager.IntensityMultiplier * this.Camera.Exposure;

                if (environmentManager.IBLReflectionProbe?.IBLRadianceTexture != null)
                {
                    this.EffectAutoParamSource.IBLMipMapLevel = environmentManager.IBLReflectionProbe.IBLRadianceTexture.Description.MipLevels;
                }
            }
        }

        /// <inheritdoc />
        protected override List<string> GetAdditionalDirectives()
        {
            var directives = base.GetAdditionalDirectives();
            this.Camera.AddAdditionalDirectives(directives);
            return directives;
        }

        /// <summary>
        /// Creates an intermediate buffer between the camera target framebuffer and the scene rendering.
        /// </summary>
        protected virtual void CreateIntermediateBuffer()
        {
            this.HighResolutionIntermediateFrameBuffer?.Dispose();

            // Null lets the helper choose the colour format: half-float with HDR, otherwise the
            // target's format.
            var colorAttachmentFormat = (PixelFormat?)null; // We want use the default color attachment.
            var depthStencilAttachmentFormat = this.FrameBuffer.DepthStencilTarget.Value.PixelFormat;

            this.HighResolutionIntermediateFrameBuffer = this.CreateIntermediateBufferHelper(
                width: (uint)this.Camera.ScreenViewport.Width,
                height: (uint)this.Camera.ScreenViewport.Height,
                colorAttachmentFormat: colorAttachmentFormat,
                colorAttachmentFlags: TextureFlags.RenderTarget | TextureFlags.ShaderResource,
                depthStencilAttachmentFormat: depthStencilAttachmentFormat,
                depthStencilAttachmentFlags: TextureFlags.DepthStencil | TextureFlags.ShaderResource);
        }

        protected virtual void CreateLowResolutionIntermediateBuffer()
        {
            this.LowResolutionIntermediateFrameBuffer?.Dispose();

            this.LowResolutionIntermediateFrameBuffer = this.CreateIntermediateBufferHelper(
                width: (uint)Math.Ceiling(this.Camera.ScreenViewport.Width / this.SuperResolutionScaleFactor),
                height: (uint)Math.Ceiling(this.Camera.ScreenViewport.Height / this.SuperResolutionScaleFactor),
                colorAttachmentFormat: null,
                colorAttachmentFlags: TextureFlags.RenderTarget | TextureFlags.ShaderResource,
                depthStencilAttachmentFormat: PixelFormat.D24_UNorm_S8_UInt,
                depthStencilAttachmentFlags: TextureFlags.DepthStencil | TextureFlags.ShaderResource,
                namePrefix: "Low");
        }

        protected FrameBuffer CreateIntermediateBufferHelper(
            uint? width = null,
            uint? height = null,
            PixelFormat? colorAttachmentFormat = null,
            TextureFlags colorAttachmentFlags = TextureFlags.RenderTarget | TextureFlags.ShaderResource,
            PixelFormat depthStencilAttachmentFormat = PixelFormat.D24_UNorm_S8_UInt,
            TextureFlags depthStencilAttachmentFlags = TextureFlags.DepthStencil | TextureFlags.ShaderResource,
            string namePrefix = null)
        {
            // A null prefix becomes empty so texture names stay well formed.
            if (namePrefix == null)
            {
                namePrefix = string.Empty;
            }

            width ??= (uint)this.Camera.ScreenViewport.Width;
            height ??= (uint)this.Camera.ScreenViewport.Height;

            var defaultColorAttachmentFormat = PixelFormat.R16G16B16A16_Float;
            var intermediateColorPixelFormat = this.Camera.HDREnabled ? defaultColorAttachmentFormat : this.FrameBuffer.ColorTargets[0].Texture.Description.Format;

            var textureType = this.FrameBuffer.ArraySize > 1 ? TextureType.Texture2DArray : TextureType.Texture2D;

            var colorAttachmentPixelFormat = colorAttachmentFormat ?? intermediateColorPixelFormat;
            var colorAttachmentDescription = new TextureDescription()
            {
                Format = colorAttachmentPixelFormat,
                Width = width.Value,
                Height = height.Value,
                Depth = 1,
                ArraySize = this.FrameBuffer.ArraySize,
                Flags = colorAttachmentFlags,
                CpuAccess = ResourceCpuAccess.None,
                MipLevels = 1,
                Type = textureType,
                Usage = ResourceUsage.Default,
                SampleCount = this.settings is not null && this.settings.MSSAEnable ? this.settings.MSAACount : TextureSampleCount.None,
            };

            Texture intermediateTexture = this.RenderPath.GraphicsContext.Factory.CreateTexture(colorAttachmentDescription, namePrefix + "IntermediateFrameBuffer_Color");

            // To resolve the rendered texture
            colorAttachmentDescription.SampleCount = TextureSampleCount.None;

            FrameBufferAttachment[] colorAttachments;
            // A separate resolved texture is created only when the target framebuffer is
            // multisampled.
            if (this.FrameBuffer.SampleCount == TextureSampleCount.None)
            {
                colorAttachments = new FrameBufferAttachment[]
                {
                    new FrameBufferAttachment(intermediateTexture, 0, this.FrameBuffer.ArraySize)
                };
            }
            else
            {
                Texture intermediateResolvedTexture = this.RenderPath.GraphicsContext.Factory.CreateTexture(colorAttachmentDescription, namePrefix + "IntermediateFrameBuffer_Color_Resolved");
                colorAttachments = new FrameBufferAttachment[]
                {
                    new FrameBufferAttachment(intermediateTexture, 0, this.FrameBuffer.ArraySize, intermediateResolvedTexture, 0, 0, PixelFormat.Unknown)
                };
            }

            var depthStencilAttachmentDescription = new TextureDescription()
            {
                Format = depthStencilAttachmentFormat,
                Width = width.Value,
                Height = height.Value,
                Depth = 1,
                ArraySize = this.FrameBuffer.ArraySize,
                Flags = depthStencilAttachmentFlags,
                CpuAccess = ResourceCpuAccess.None,
                MipLevels = 1,
                Type = textureType,
                Usage = ResourceUsage.Default,
                SampleCount = this.settings is not null && this.settings.MSSAEnable ? this.settings.MSAACount : TextureSampleCount.None,
            };

            Texture intermediateDepthStencilTexture = this.RenderPath.GraphicsContext.Factory.CreateTexture(depthStencilAttachmentDescription, namePrefix + "IntermediateFrameBuffer_Depth");
            FrameBufferAttachment depthStencilAttachment = new FrameBufferAttachment(intermediateDepthStencilTexture, 0, this.FrameBuffer.ArraySize);

            return this.RenderPath.GraphicsContext.Factory.CreateFrameBuffer(depthStencilAttachment, colorAttachments, createColorResolvedAttachments: true);
        }

        /// <summary>
        /// Clean resources associated to camera.
        /// </summary>
        protected override void Destroy()
        {
            base.Destroy();

            // Unregistering first stops framebuffer events from reaching the render path during
            // teardown.
            this.CameraRenderPath?.UnregisterDrawContext(this);
            this.AutoExposure?.Dispose();
            this.TemporalHistory?.Dispose();
            // Attachment textures are released explicitly before the framebuffer itself.
            this.HighResolutionIntermediateFrameBuffer?.ColorTargets[0].Texture?.Dispose();
            this.HighResolutionIntermediateFrameBuffer?.DepthStencilTarget?.Texture?.Dispose();
            this.HighResolutionIntermediateFrameBuffer?.Dispose();
        }
    }
}
