using System;
using System.Runtime.InteropServices;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// Creates the resources of a graphics context. A backend implements the core creators; the
    /// typed overloads pin their data and forward to them.
    /// </summary>
    public abstract class ResourceFactory
    {
        protected abstract GraphicsContext GraphicsContext { get; }

        public abstract Buffer CreateBuffer(IntPtr data, ref BufferDescription description, string debugName = null);

        public Buffer CreateBuffer(ref BufferDescription description, string debugName = null)
        {
            return this.CreateBuffer(IntPtr.Zero, ref description, debugName);
        }

        public Buffer CreateBuffer(BufferDescription description, string debugName = null)
        {
            return this.CreateBuffer(IntPtr.Zero, ref description, debugName);
        }

        public unsafe Buffer CreateBuffer<T>(T[] data, ref BufferDescription description, string debugName = null)
            where T : unmanaged
        {
            fixed (T* p = data)
            {
                return this.CreateBuffer((IntPtr)p, ref description, debugName);
            }
        }

        public unsafe Buffer CreateBuffer<T>(ref T data, ref BufferDescription description, string debugName = null)
            where T : unmanaged
        {
            fixed (T* p = &data)
            {
                return this.CreateBuffer((IntPtr)p, ref description, debugName);
            }
        }

        /// <summary>
        /// Creates a texture, filled from one data box per subresource when data is given.
        /// </summary>
        public abstract Texture CreateTexture(DataBox[] data, ref TextureDescription description, string debugName = null);

        public Texture CreateTexture(ref TextureDescription description, string debugName = null)
        {
            return this.CreateTexture(null, ref description, debugName);
        }

        public Texture CreateTexture(TextureDescription description, string debugName = null)
        {
            return this.CreateTexture(null, ref description, debugName);
        }

        public abstract TextureView CreateTextureView(Texture texture, ref TextureViewDescription description, string debugName = null);

        /// <summary>
        /// Creates a view of one mip of a texture (all its slices) in the given format.
        /// </summary>
        public TextureView CreateTextureView(Texture texture, PixelFormat format, uint mipLevel = 0, string debugName = null)
        {
            ref var textureDescription = ref texture.Description;
            var description = new TextureViewDescription(
                format == PixelFormat.Unknown ? textureDescription.Format : format,
                mipLevel,
                1,
                0,
                textureDescription.ArraySize * textureDescription.Faces,
                Math.Max(1, textureDescription.Width >> (int)mipLevel),
                Math.Max(1, textureDescription.Height >> (int)mipLevel));
            return this.CreateTextureView(texture, ref description, debugName);
        }

        public abstract SamplerState CreateSamplerState(ref SamplerStateDescription description);

        /// <summary>
        /// Creates a frame buffer from its attachments. A managed frame buffer disposes them with
        /// itself; resolved colour attachments are created for multisampled targets on request.
        /// </summary>
        public abstract FrameBuffer CreateFrameBuffer(FrameBufferAttachment? depthTarget, FrameBufferAttachment[] colorTargets, bool managed = true, bool createColorResolvedAttachments = false);

        public abstract ResourceLayout CreateResourceLayout(ref ResourceLayoutDescription description);

        public abstract ResourceSet CreateResourceSet(ref ResourceSetDescription description);

        public abstract GraphicsPipelineState CreateGraphicsPipeline(ref GraphicsPipelineDescription description);

        public abstract ComputePipelineState CreateComputePipeline(ref ComputePipelineDescription description);

        public abstract Shader CreateShader(ref ShaderDescription description);

        public abstract CommandQueue CreateCommandQueue(CommandQueueType queueType = CommandQueueType.Graphics);

        public abstract QueryHeap CreateQueryHeap(ref QueryHeapDescription description);
    }
}
