/*
 * Finds the minimum and maximum depth of a depth texture on the GPU and passes the result to a
 * camera. ProcessFrame keeps a readable view of the depth texture, derives remap values from the
 * camera's near and far planes, resets the output buffer and dispatches the depth-bounds effect in
 * 16x16 groups. It then copies the result into a staging buffer. The first call skips reading it
 * back, and later calls map that staging buffer and assign its contents to camera.Bounds. Destroy
 * releases both buffers and the view.
 */
using System.Runtime.CompilerServices;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Computes;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using Buffer = Evergine.Common.Graphics.Buffer;

namespace Evergine.Framework.Graphics
{
    public class ComputeDepthBounds : DisposableObject
    {
        private GraphicsContext graphicsContext;

        protected AutoDepthBounds AutoDepthBounds;
        protected Buffer DepthBoundsBuffer;
        protected Buffer StagingDepthBoundsBuffer;
        /// <summary>
        /// Starting values with Min at float.MaxValue and Max at 0. They are written into
        /// DepthBoundsBuffer before every dispatch.
        /// </summary>
        private Camera.DepthBounds initvalues;

        private TextureView depthView;
        private Vector2 DepthRemap;

        public ComputeDepthBounds()
            : base()
        {
            this.firstFrame = true;

            var assetService = Application.Current.Container.Resolve<AssetsService>();
            this.graphicsContext = Application.Current.Container.Resolve<GraphicsContext>();

            var depthBoundsEffect = assetService.Load<Effect>(DefaultResourcesIDs.DepthBoundsID);
            this.AutoDepthBounds = new AutoDepthBounds(depthBoundsEffect);

            // Holds exactly one DepthBounds, as a structured buffer whose stride equals that size,
            // so the shader can both read it and write it.
            var description = new BufferDescription((uint)Unsafe.SizeOf<Camera.DepthBounds>(), BufferFlags.Structured | BufferFlags.ShaderResource | BufferFlags.UnorderedAccess, ResourceUsage.Default, ResourceCpuAccess.Read, Unsafe.SizeOf<Camera.DepthBounds>());
            this.initvalues = new Camera.DepthBounds() { Min = float.MaxValue, Max = 0 };
            this.DepthBoundsBuffer = this.graphicsContext.Factory.CreateBuffer<Camera.DepthBounds>(ref this.initvalues, ref description, "DepthBoundsBuffer");
            // Reuses the same size for a staging copy the CPU can map. The stride is cleared
            // because the copy is not structured.
            description.Flags = BufferFlags.None;
            description.CpuAccess = ResourceCpuAccess.Read | ResourceCpuAccess.Write;
            description.Usage = ResourceUsage.Staging;
            description.StructureByteStride = 0;
            this.StagingDepthBoundsBuffer = this.graphicsContext.Factory.CreateBuffer(ref description, "StagingDepthBoundsBuffer");
        }

        private bool firstFrame;
        public unsafe void ProcessFrame(CommandBuffer commandBuffer, Texture depth, Camera camera)
        {
            // The view is rebuilt only when none exists yet or a different depth texture is passed
            // in.
            if (this.depthView == null || (this.depthView.Texture != depth))
            {
                this.RefreshDepthView(depth);
            }

            this.AutoDepthBounds.DepthView = this.depthView;
            this.AutoDepthBounds.Output = this.DepthBoundsBuffer;

            // Worked example with near 0.1 and far 1000, which gives a ratio of 10000. With
            // reverse Z the remap is (10000, 0), and otherwise it is (-9999, 10000).
            if (this.graphicsContext.ReverseZBuffer)
            {
                this.DepthRemap.X = camera.FarPlane / camera.NearPlane;
                this.DepthRemap.Y = 0;
            }
            else
            {
                this.DepthRemap.Y = camera.FarPlane / camera.NearPlane;
                this.DepthRemap.X = 1 - this.DepthRemap.Y;
            }

            this.AutoDepthBounds.Params_DepthRemap = this.DepthRemap;

            commandBuffer.BeginDebugMarker("ComputeDepthBounds");
            // Resets the bounds so that values from an earlier dispatch do not carry into this
            // one.
            commandBuffer.UpdateBufferData(this.DepthBoundsBuffer, ref this.initvalues);

            this.AutoDepthBounds.Run2D(commandBuffer, this.depthView.Description.Width, this.depthView.Description.Height, 16u, 16u);

            commandBuffer.CopyBufferDataTo(this.DepthBoundsBuffer, this.StagingDepthBoundsBuffer, (uint)Unsafe.SizeOf<Camera.DepthBounds>());
            commandBuffer.EndDebugMarker();

            // On the first call nothing has been read back yet, so the mapping is skipped for that
            // call only.
            if (!this.firstFrame)
            {
                MappedResource mappedResource = this.graphicsContext.MapMemory(this.StagingDepthBoundsBuffer, MapMode.Read);
                ref Camera.DepthBounds result = ref Unsafe.AsRef<Camera.DepthBounds>(mappedResource.Data.ToPointer());
                camera.Bounds = result;

                this.graphicsContext.UnmapMemory(this.StagingDepthBoundsBuffer);
            }
            else
            {
                this.firstFrame = false;
            }
        }

        public void RefreshDepthView(Texture depth)
        {
            this.depthView?.Dispose();
            PixelFormat format = PixelFormat.Unknown;

            // Depth formats cannot be sampled directly, so each one maps to a color format of
            // matching width. Unlisted formats fall back to the 24-bit view.
            switch (depth.Description.Format)
            {
                case PixelFormat.D32_Float_S8X24_UInt:
                    format = PixelFormat.R32_Float_X8X24_Typeless;
                    break;
                case PixelFormat.R32_Typeless:
                case PixelFormat.D32_Float:
                    format = PixelFormat.R32_Float;
                    break;
                case PixelFormat.D24_UNorm_S8_UInt:
                default:
                    format = PixelFormat.R24_UNorm_X8_Typeless;
                    break;
            }

            this.depthView = this.graphicsContext.Factory.CreateTextureView(depth, format);
        }

        protected override void Destroy()
        {
            this.DepthBoundsBuffer?.Dispose();
            this.StagingDepthBoundsBuffer?.Dispose();
            this.depthView?.Dispose();
        }
    }
}
