using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using SysBuffer = Evergine.Common.Graphics.Buffer;

namespace Evergine.GaussianSplatting
{
    internal sealed class GSplatViewDataPreprocessor : Evergine.Framework.DisposableObject
    {
        /// <summary>
        /// Group size passed to Run1D; the compute shader's thread-group size must agree with it.
        /// </summary>
        private const uint GroupSize = 256;

        private readonly GraphicsContext graphicsContext;
        private readonly ComputeTask viewDataTask;
        private readonly uint splatCount;
        private readonly uint textureWidth;
        private readonly Texture selectionTexture;
        private readonly SysBuffer splatDataBuffer;
        private readonly SysBuffer splatSHDataBuffer;

        private SysBuffer? viewDataBuffer;
        private SysBuffer? dummySHDataBuffer;
        private Texture? dummySelectionTexture;
        private DrawContext? registeredDrawContext;
        private ViewDataParams pendingParameters;
        private bool hasPendingParameters;

        /// <summary>
        /// Set by CreateResources in the constructor, and null again only after Destroy.
        /// </summary>
        public SysBuffer ViewDataBuffer => this.viewDataBuffer!;

        public GSplatViewDataPreprocessor(GraphicsContext graphicsContext, uint splatCount, Size textureSize, Texture selectionTexture, GSplatGpuSourceData gpuSourceData)
        {
            // Only the main splat buffer is required; spherical-harmonic data and the selection
            // texture are optional.
            if (gpuSourceData?.SplatDataBuffer == null)
            {
                throw new ArgumentNullException(nameof(gpuSourceData), "GSplatViewDataPreprocessor requires GPU source buffers.");
            }

            this.graphicsContext = graphicsContext;
            var assetsService = Evergine.Framework.Application.Current.Container.Resolve<AssetsService>();
            var viewDataEffect = assetsService.Load<Effect>(GSplatResourceIDs.GSplatViewDataPreprocessor);
            this.viewDataTask = new ComputeTask(viewDataEffect);

            this.splatCount = splatCount;
            this.textureWidth = (uint)textureSize.Width;
            this.dummySelectionTexture = selectionTexture == null ? this.CreateDummySelectionTexture() : null;
            this.selectionTexture = selectionTexture ?? this.dummySelectionTexture!;
            this.dummySHDataBuffer = gpuSourceData?.SplatSHDataBuffer == null ? this.CreateDummySHDataBuffer() : null;

            var splatDataBuffer = gpuSourceData.SplatDataBuffer;
            this.splatDataBuffer = splatDataBuffer;

            var splatSHDataBuffer = gpuSourceData?.SplatSHDataBuffer ?? this.dummySHDataBuffer!;
            this.splatSHDataBuffer = splatSHDataBuffer;
            this.CreateResources();
        }

        /// <summary>
        /// Layout of one output record: position, axis and color, each four floats, so the stride
        /// is 48 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SplatViewData
        {
            public Evergine.Mathematics.Vector4 Position;
            public Evergine.Mathematics.Vector4 Axis;
            public Evergine.Mathematics.Vector4 Color;
        }

        /// <summary>
        /// Nothing is dispatched here. If Update is called twice before the next pre-render, the
        /// second set of parameters replaces the first.
        /// </summary>
        public void Update(DrawContext drawContext, Matrix4x4 worldTransform, Vector2 viewport, uint shBands, bool renderSelection, uint currentSelectionID, Vector3 selectionColor, Vector3 previewSelectionColor, float minContribution)
        {
            var modelView = Matrix4x4.Multiply(worldTransform, drawContext.View);

            // Counts and IDs are packed into float vectors for the constant buffer. For example,
            // 10000 splats and a texture width of 2048 become Viewport.z = 10000 and Viewport.w =
            // 2048.
            this.pendingParameters = new ViewDataParams
            {
                ModelView = modelView,
                Projection = drawContext.RenderProjection,
                Viewport = new Vector4(viewport.X, viewport.Y, this.splatCount, this.textureWidth),
                Flags = new UInt4(shBands, renderSelection ? 1u : 0u, (this.selectionTexture != this.dummySelectionTexture) ? 1u : 0u, 0),
                SelectionColorAndCurrent = new Vector4(selectionColor, currentSelectionID),
                PreviewSelectionColorAndAlpha = new Vector4(previewSelectionColor, 0),
                Tuning = new Vector4(minContribution, 0, 0, 0),
            };

            this.hasPendingParameters = true;
            this.RegisterDrawContext(drawContext);
        }

        /// <summary>
        /// Unsubscribing comes first so the pre-render callback cannot run against disposed
        /// resources. The splat buffers and a caller-supplied selection texture are not disposed
        /// here; only objects this class created are.
        /// </summary>
        protected override void Destroy()
        {
            this.UnregisterDrawContext();
            this.viewDataTask?.Dispose();
            this.viewDataBuffer?.Dispose();
            this.dummySHDataBuffer?.Dispose();
            this.dummySelectionTexture?.Dispose();

            this.viewDataBuffer = null;
            this.dummySHDataBuffer = null;
            this.dummySelectionTexture = null;
            this.hasPendingParameters = false;
        }

        private void CreateResources()
        {
            // The output buffer holds one record per splat. For example, 10000 splats at 48 bytes
            // each gives a 480000-byte buffer.
            var viewDataStride = Unsafe.SizeOf<SplatViewData>();
            var viewDataDescription = new BufferDescription(
                this.splatCount * (uint)viewDataStride,
                BufferFlags.ShaderResource | BufferFlags.UnorderedAccess | BufferFlags.Structured,
                ResourceUsage.Default,
                ResourceCpuAccess.None,
                viewDataStride);
            this.viewDataBuffer = this.graphicsContext.Factory.CreateBuffer(ref viewDataDescription, "GSplatViewData");

            // These slot numbers must match the compute shader's registers. The bindings are set
            // once because the bound objects never change after construction.
            this.viewDataTask.SetSBuffer(this.splatDataBuffer, 0);
            this.viewDataTask.SetSBuffer(this.splatSHDataBuffer, 1);
            this.viewDataTask.SetTexture(this.selectionTexture, 2);
            this.viewDataTask.SetUABuffer(this.viewDataBuffer, 0);
        }

        private void RegisterDrawContext(DrawContext drawContext)
        {
            // Re-subscribing to the same context on every Update would attach the handler again,
            // so the call returns early when the context is unchanged.
            if (this.registeredDrawContext == drawContext)
            {
                return;
            }

            // Switching to another draw context drops the old subscription, so only one context
            // triggers the dispatch.
            this.UnregisterDrawContext();
            this.registeredDrawContext = drawContext;
            this.registeredDrawContext.OnPreRender += this.DrawContext_OnPreRender;
        }

        private void UnregisterDrawContext()
        {
            if (this.registeredDrawContext != null)
            {
                this.registeredDrawContext.OnPreRender -= this.DrawContext_OnPreRender;
                this.registeredDrawContext = null;
            }
        }

        private void DrawContext_OnPreRender(DrawContext drawContext, Evergine.Common.Graphics.CommandBuffer commandBuffer)
        {
            if (!this.hasPendingParameters)
            {
                return;
            }

            // The flag is cleared before dispatching, so a frame without an Update produces no
            // dispatch.
            this.hasPendingParameters = false;

            this.viewDataTask.CBuffers[0].SetBufferData(this.pendingParameters);
            // Dispatches work over splatCount items, one per splat, with groups of GroupSize
            // threads.
            this.viewDataTask.Run1D(commandBuffer, this.splatCount, GroupSize);
        }

        private unsafe Texture CreateDummySelectionTexture()
        {
            var pixel = (byte)0;
            var dataBox = new DataBox((nint)(&pixel), 1, 1);

            var textureDescription = new TextureDescription
            {
                ArraySize = 1,
                Width = 1,
                Height = 1,
                Format = PixelFormat.R8_UInt,
                Depth = 1,
                MipLevels = 1,
                CpuAccess = ResourceCpuAccess.None,
                SampleCount = TextureSampleCount.None,
                Type = TextureType.Texture2D,
                Usage = ResourceUsage.Default,
                Flags = TextureFlags.ShaderResource,
            };

            return this.graphicsContext.Factory.CreateTexture(new[] { dataBox }, ref textureDescription, "GSplatDummySelectionTexture");
        }

        private SysBuffer CreateDummySHDataBuffer()
        {
            // A single default element gives slot 1 a valid buffer when no spherical-harmonic data
            // exists.
            var values = new GSplatGpuSHSource[] { default };
            return this.CreateStructuredBuffer(values, Unsafe.SizeOf<GSplatGpuSHSource>(), "GSplatDummySHSource");
        }

        private SysBuffer CreateStructuredBuffer<T>(T[] values, int stride, string debugName)
            where T : unmanaged
        {
            var bufferDescription = new BufferDescription(
                (uint)(values.Length * stride),
                BufferFlags.ShaderResource | BufferFlags.Structured,
                ResourceUsage.Default,
                ResourceCpuAccess.None,
                stride);

            return this.graphicsContext.Factory.CreateBuffer(values, ref bufferDescription, debugName);
        }

        /// <summary>
        /// Field order must match constant buffer 0 in the compute shader: two matrices plus five
        /// four-component vectors, 208 bytes in all.
        /// </summary>
        private struct ViewDataParams
        {
            public Matrix4x4 ModelView;
            public Matrix4x4 Projection;
            public Vector4 Viewport;
            public UInt4 Flags;
            public Vector4 SelectionColorAndCurrent;
            public Vector4 PreviewSelectionColorAndAlpha;
            public Vector4 Tuning;
        }
    }
}
