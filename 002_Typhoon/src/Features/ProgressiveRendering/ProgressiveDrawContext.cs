using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Evergine.Mathematics;
using System;
using System.Runtime.CompilerServices;
using Typhoon.Features.PointSelection;
using Typhoon.PlugIns;
using Buffer = Evergine.Common.Graphics.Buffer;

namespace Typhoon.Features.ProgressiveRendering
{
    public class ProgressiveDrawContext : ForwardDrawContext
    {

        //Properties initialization
        //IMPORTANT THIS VALUES MUST BE THE SAME THAT IN THE SHADER!
        public readonly uint GroupSize = 1024;
        /// <summary>
        /// 65535 groups of 1024 threads per dispatch.
        /// </summary>
        public readonly uint MaxNumThreadsToLaunch = 65535 * 1024;
        /// <summary>
        /// The max number of points that can contained in each buffer.
        /// 
        /// A Gpu buffer has a maximum size and should be split in different buffers when exceeds that limit.
        /// </summary>
        public readonly uint MaxPointsPerBuffer = 100000000;
        public readonly uint MaxLabelsNumber = 65536;
        public readonly uint MaxCloudsNumber = 256;

        //Gpu buffers
        public Buffer[] PointsBuffers; //The point clouds to be rendered separated in different buffers
        public Buffer LabelsVisibilityBuffer;
        public Buffer LabelsColorBuffer;
        public Buffer CloudDataBuffer;
        

        //Directives related properties
        public string RenderColorDirectiveName; //Name of the directive Color
        public string LimitBoxActiveDirective;
        public string SelectionColorDirective;

        //Name of the directive PreviewSelection with values OFF, SPHERE, CUBE
        public string PreviewSelectionModeDirectiveName
        {
            get
            {
                Selectors val = CurrentPreviewSelector;
                // Values 0 and 1 both map to the sphere preview, so a None value of 0 or 1 would
                // also pick PREVIEW_SPHERE.
                if ((uint)val <= 1u)
                {
                    return "PREVIEW_SPHERE";
                }

                // Any selector other than Cube that is not 0 or 1 turns the preview off.
                if (val != Selectors.Cube)
                {
                    return "PREVIEW_OFF";
                }

                return "PREVIEW_CUBE";
            }
        }

        /// <summary>
        /// For new clouds uncolored
        /// </summary>
        public Vector3 SelectionColor = new Vector3(255,0,0);
        /// <summary>
        /// For new clouds unselected to be colored to be able to see it
        /// </summary>
        public Vector3 PreviewSelectionColor = new Vector3(255, 180, 0);

        /// <summary>
        /// The selection colors are just special ids that are converted in colors in the shader
        /// So a point can be assigned to an existing unselected cloud with 1 or new unselected cloud with 2
        /// In the prepare shaders i assign an id (+3 so it never match if there are existing ids) to each new cloud
        /// </summary>
        public uint CurrentSelectionId = 3;

        //The depth texture that contains the depth values processed by the progressive render
        public Texture DepthTexture;
        //A layer to represent the texture of DepthTexture that can be written in a compute shader
        //Direct3d didn't allows writes to a texture format used both in a render target and a compute shader
        //We need to generate spheres to approximate the changes in the depth texture so the writing to the render
        //Target depthTexture and the narrowing of that format dsisables the use of such texture in a compute shader 
        public Texture WriteableDepthTexture;
        //The texture that contains computed color values 
        public Texture ColorTexture;

        //The gpu buffers where the progressive method process result is stored
        public Buffer DepthBuffer;
        public Buffer RedGreenColorBuffer;
        public Buffer BlueAndSamplesBuffer;

        //Properties that can be modified willingly to change the progressive behavior
        public uint PixelSize;
        public Vector3 MinLimitBox;
        public Vector3 MaxLimitBox;

        //The number of points that will be projected in each call
        public uint PointsToProjectPerFrame = 10000000;

        //The batcher that allows to know what clouds must me rendered each frame and with properties like transforms and other material properties
        public CloudRenderBatcher CloudRenderBatcher = new CloudRenderBatcher();

        public float SelectionSphereRadius;
        public Vector3 SelectionSpherePosition;
        
        public Vector3 MinSelectionCube;
        public Vector3 MaxSelectionCube;

        public uint CurrentDeletionId;
        public uint NumPoints => CloudRenderBatcher.RenderBatchEndIndex;

        //Required properties to behave as a RenderManager drawcontext
        private bool requestRender = false;
        private bool performanceQueryEnabled = false;

        //The buffers used to store the reproject process result
        private Evergine.Common.Graphics.Buffer reprojectBufferA;
        private Evergine.Common.Graphics.Buffer reprojectBufferB;
        private bool rotateReprojectBuffers;

        //Current screen size stored to see if the screen size has changed
        private uint cachedScreenWidth;
        private uint cachedScreenHeight;

        //The gpu config used for queries
        private GraphicsContext graphicsContext;

        //Selector used for fancy white/red point previewing
        private Typhoon.Features.PointSelection.Selectors previousPreviewSelector = Typhoon.Features.PointSelection.Selectors.None;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressiveDrawContext" /> class.
        /// </summary>
        /// <param name="renderPipeline">The render pipeline.</param>
        /// <param name="cameraRenderPath">The target camera render path.</param>
        /// <param name="camera">The target camera.</param>
        public ProgressiveDrawContext(
            RenderPipeline renderPipeline, 
            CameraRenderPath cameraRenderPath,
            Camera camera)
            : base(renderPipeline, cameraRenderPath, camera)
        {
            graphicsContext = Evergine.Framework.Application.Current.Container.Resolve<GraphicsContext>();
        }

        /// <summary>
        /// The profiler for mesuring the gpu time of the different adaptive rendering
        /// </summary>
        public GpuTimestampProfiler Profiler { get; private set; }

        /// <summary>
        /// The reproject buffer where the current state of the render is stored when a no high quality request comes
        /// </summary>
        public Evergine.Common.Graphics.Buffer CurrentReprojectBuffer =>
            this.rotateReprojectBuffers ? this.reprojectBufferA : this.reprojectBufferB;

        /// <summary>
        /// The reproject buffer where the previous state of the render is stored when a no high quality request comes
        /// </summary>
        public Evergine.Common.Graphics.Buffer PreviousReprojectBuffer =>
            this.rotateReprojectBuffers ? this.reprojectBufferB : this.reprojectBufferA;

        /// <summary>
        /// the gros preview selector if the user is checking a selection
        /// </summary>
        public Typhoon.Features.PointSelection.Selectors CurrentPreviewSelector { private get; set; }

        /// <summary>
        /// A redraw is needed when one was requested, the view-projection or the batched clouds
        /// changed, or the preview selector differs from the previous frame. Clearing the selector
        /// each frame makes a preview ending also trigger a redraw.
        /// </summary>
        public bool RenderRequired =>
            this.requestRender ||
            this.ViewProjection != PreviousViewProjection ||
            CloudRenderBatcher.RenderRequired() ||
            previousPreviewSelector != CurrentPreviewSelector;

        /// <summary>
        /// Only the clear, compose and default passes render to the framebuffer. The reproject and
        /// compute-depth passes return null.
        /// </summary>
        public override FrameBuffer GetPassFramebuffer(int passID)
        {
            switch (passID)
            {
                case ProgressiveRenderPath.ClearDepthBuffer:
                case ProgressiveRenderPath.ComposeImage:
                case ProgressiveRenderPath.DefaultRender:
                    return this.RenderFramebuffer;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Switch the current reproject buffer for the other one
        /// 
        /// This allows to preserve the previous state for progressive temporal reuse
        /// </summary>
        public void RotateReprojectBuffers()
        {
            // The two reproject buffers swap roles, so Current and Previous always name different
            // buffers.
            this.rotateReprojectBuffers = !this.rotateReprojectBuffers;
        }

        /// <summary>
        /// To be called at the end of the frame in the preffixPass
        /// </summary>
        public void EndFrame()
        {
            this.CloudRenderBatcher.EndRenderBatching();
            
            // Requests are consumed once per frame. Callers must request again for every frame
            // they need redrawn.
            this.requestRender = false;
            // Keeps the preview from this frame so RenderRequired can see a change next frame. The
            // selector is then reset, so callers must set it again every frame they want a
            // preview.
            this.previousPreviewSelector = this.CurrentPreviewSelector;
            this.CurrentPreviewSelector = Typhoon.Features.PointSelection.Selectors.None;

            this.Profiler?.EndFrame();
        }

        //Binds all the buffers (if available)
        public void BindPointBuffers(dynamic shader)
        {
            // Only the first ten buffers are bound. Any buffers beyond ten are ignored here.
            if (this.PointsBuffers == null || this.PointsBuffers.Length == 0)
            {
                return;
            }
            
            if(this.PointsBuffers.Length >= 1)
            {
                shader.PointBuffer0 = PointsBuffers[0];
            }

            if (this.PointsBuffers.Length >= 2)
            {
                shader.PointBuffer1 = PointsBuffers[1];
            }

            if (this.PointsBuffers.Length >= 3)
            {
                shader.PointBuffer2 = PointsBuffers[2];
            }

            if (this.PointsBuffers.Length >= 4)
            {
                shader.PointBuffer3 = PointsBuffers[3];
            }

            if (this.PointsBuffers.Length >= 5)
            {
                shader.PointBuffer4 = PointsBuffers[4];
            }

            if (this.PointsBuffers.Length >= 6)
            {
                shader.PointBuffer5 = PointsBuffers[5];
            }

            if (this.PointsBuffers.Length >= 7)
            {
                shader.PointBuffer6 = PointsBuffers[6];
            }

            if (this.PointsBuffers.Length >= 8)
            {
                shader.PointBuffer7 = PointsBuffers[7];
            }

            if (this.PointsBuffers.Length >= 9)
            {
                shader.PointBuffer8 = PointsBuffers[8];
            }
            if (this.PointsBuffers.Length >= 10)
            {
                shader.PointBuffer9 = PointsBuffers[9];
            }
        }

        public void RequestRender(bool value = true)
        {
            // ORed in, so a false argument never cancels a request made earlier in the frame.
            this.requestRender |= value;
        }

        public void EnableGpuProfiling(bool enabled, uint maxQueries = 64)
        {
            // The profiler is created once and reused. Disabling disposes it, so enabling again
            // starts a fresh profiler.
            if (enabled && this.Profiler == null)
            {
                this.Profiler = new GpuTimestampProfiler(this.graphicsContext, maxQueries);
            }
            else if (!enabled && this.Profiler != null)
            {
                this.Profiler.Dispose();
                this.Profiler = null;
            }

            this.performanceQueryEnabled = enabled;
        }

        protected override void Collect()
        {
            base.Collect();

            // The profiler frame opens here and closes in EndFrame.
            this.Profiler?.BeginFrame();

            // Resources are rebuilt only when the display size changes. The cached size starts at
            // 0, so the first non-empty frame creates them.
            if (this.cachedScreenWidth != this.Camera.Display.Width ||
                this.cachedScreenHeight != this.Camera.Display.Height)
            {
                //Screen size changed
                this.RefreshFrameBuffers();
            }
        }
        protected override void Destroy()
        {
            base.Destroy();

            this.DestroyResources();
            // The point buffers are owned by this context and released with it.
            if (this.PointsBuffers != null)
            {
                for (int i = 0; i < this.PointsBuffers.Length; i++)
                {
                    this.PointsBuffers[i].Dispose();
                }
            }

            this.Profiler?.Dispose();
        }

        private void RefreshFrameBuffers()
        {
            this.cachedScreenWidth = this.Camera.Display.Width;
            this.cachedScreenHeight = this.Camera.Display.Height;

            // The new size is cached before this check, so a zero-size display leaves the old
            // resources in place until the size changes again.
            if (this.cachedScreenHeight == 0 || this.cachedScreenWidth == 0)
            {
                return;
            }

            // Size-dependent resources are released before they are recreated.
            this.DestroyResources();
            this.CreateFrameBuffers();
        }

        private void CreateFrameBuffers()
        {
            TextureDescription colorTextureDesc = new TextureDescription()
            {
                Format = PixelFormat.R8G8B8A8_UNorm,
                Width = this.cachedScreenWidth,
                Height = this.cachedScreenHeight,
                Depth = 1,
                ArraySize = 1,
                Flags = TextureFlags.RenderTarget | TextureFlags.ShaderResource | TextureFlags.UnorderedAccess,
                CpuAccess = ResourceCpuAccess.None,
                MipLevels = 1,
                Type = TextureType.Texture2D,
                Usage = ResourceUsage.Default,
                SampleCount = TextureSampleCount.None
            };

            TextureDescription depthTextureDesc = new TextureDescription()
            {
                Format = PixelFormat.D32_Float_S8X24_UInt,
                Width = this.cachedScreenWidth,
                Height = this.cachedScreenHeight,
                Depth = 1,
                ArraySize = 1,
                Flags = TextureFlags.DepthStencil | TextureFlags.ShaderResource,
                CpuAccess = ResourceCpuAccess.None,
                MipLevels = 1,
                Type = TextureType.Texture2D,
                Usage = ResourceUsage.Default,
                SampleCount = TextureSampleCount.None
            };

            TextureDescription writableDepthTextureDesc = new TextureDescription()
            {
                Format = PixelFormat.R32_Float,
                Width = this.cachedScreenWidth,
                Height = this.cachedScreenHeight,
                Depth = 1,
                ArraySize = 1,
                Flags = TextureFlags.UnorderedAccess,
                CpuAccess = ResourceCpuAccess.None,
                MipLevels = 1,
                Type = TextureType.Texture2D,
                Usage = ResourceUsage.Default,
                SampleCount = TextureSampleCount.None
            };

            Texture colorTexture = this.graphicsContext.Factory.CreateTexture(ref colorTextureDesc, "ColorTexture");
            Texture depthTexture = this.graphicsContext.Factory.CreateTexture(ref depthTextureDesc, "DepthTexture");
            // A separate R32_Float texture, because the depth-stencil format cannot be bound for
            // unordered access.
            WriteableDepthTexture = this.graphicsContext.Factory.CreateTexture(ref writableDepthTextureDesc, "WritableDepthTexture");

            BufferDescription gpuBufferDesc = new BufferDescription()
            {
                SizeInBytes = this.cachedScreenWidth * this.cachedScreenHeight * sizeof(UInt32),
                StructureByteStride = sizeof(UInt32),
                Usage = ResourceUsage.Default,
                Flags = BufferFlags.ShaderResource | BufferFlags.UnorderedAccess,
                CpuAccess = ResourceCpuAccess.None
            };

            this.DepthBuffer = this.graphicsContext.Factory.CreateBuffer(ref gpuBufferDesc, "DepthBuffer");
            this.RedGreenColorBuffer = this.graphicsContext.Factory.CreateBuffer(ref gpuBufferDesc, "RedGreenColorBuffer");
            this.BlueAndSamplesBuffer = this.graphicsContext.Factory.CreateBuffer(ref gpuBufferDesc, "BlueAndSamplesBuffer");

            this.reprojectBufferA = this.graphicsContext.Factory.CreateBuffer(ref gpuBufferDesc, "ReprojectBufferA");
            this.reprojectBufferB = this.graphicsContext.Factory.CreateBuffer(ref gpuBufferDesc, "ReprojectBufferB");

            
            BufferDescription labelsVisibilityBufferDesc = new BufferDescription()
            {
                SizeInBytes = this.MaxLabelsNumber * sizeof(UInt32),
                StructureByteStride = sizeof(UInt32),
                Usage = ResourceUsage.Dynamic,
                Flags = BufferFlags.ShaderResource | BufferFlags.Structured,
                CpuAccess = ResourceCpuAccess.Write
            };

            this.LabelsVisibilityBuffer = this.graphicsContext.Factory.CreateBuffer(
                ref labelsVisibilityBufferDesc, 
                "LabelsVisibilityBuffer");
            
            // The same description is reused: four 32-bit values per label color.
            labelsVisibilityBufferDesc.SizeInBytes = this.MaxLabelsNumber * sizeof(UInt32) * 4;
            labelsVisibilityBufferDesc.StructureByteStride = sizeof(UInt32) * 4;

            this.LabelsColorBuffer =
                this.graphicsContext.Factory.CreateBuffer(ref labelsVisibilityBufferDesc, "LabelsColorBuffer");

            // One CloudData struct per cloud, with its stride equal to the managed size of
            // CloudData. This must match the layout in the shader.
            labelsVisibilityBufferDesc.SizeInBytes = (uint)(MaxCloudsNumber * Unsafe.SizeOf<CloudData>());
            labelsVisibilityBufferDesc.StructureByteStride = Unsafe.SizeOf<CloudData>();

            this.CloudDataBuffer =
                this.graphicsContext.Factory.CreateBuffer(ref labelsVisibilityBufferDesc, "CloudData");

            this.HighResolutionIntermediateFrameBuffer =
                this.graphicsContext.Factory.CreateFrameBuffer(
                    new FrameBufferAttachment(depthTexture),
                    new [] { new FrameBufferAttachment(colorTexture) }, 
                    true, 
                    false);

            // Both textures are read back from the framebuffer so they refer to its attachments.
            this.ColorTexture = this.HighResolutionIntermediateFrameBuffer.ColorTargets[0].Texture;
            this.DepthTexture = this.HighResolutionIntermediateFrameBuffer.DepthStencilTarget.Value.Texture;

            // Raises the event that lets the render path register this context, after the
            // framebuffer exists.
            this.FireOnFrameBufferProcessed();
        }

        private void DestroyResources()
        {
            // WriteableDepthTexture and the label and cloud buffers are released here too, since each
            // resize creates new ones.
            ColorTexture?.Dispose();
            DepthTexture?.Dispose();
            this.WriteableDepthTexture?.Dispose();
            this.LabelsVisibilityBuffer?.Dispose();
            this.LabelsColorBuffer?.Dispose();
            this.CloudDataBuffer?.Dispose();
            this.HighResolutionIntermediateFrameBuffer?.Dispose();

            this.DepthBuffer?.Dispose();
            this.RedGreenColorBuffer?.Dispose();
            this.BlueAndSamplesBuffer?.Dispose();
            this.reprojectBufferA?.Dispose();
            this.reprojectBufferB?.Dispose();
        }
    }
}
